
/*
 * Routes navigation through the current Shell: NavigateTo goes to a route string, while GoBack and
 * GoBackModal pop the regular and modal navigation stacks.
 */
namespace SafetyInspection.Services.Routing {
    public class ShellRoutingService : IRoutingService {

        #region Initialization

        public ShellRoutingService() {
        }

        #endregion

        #region IRoutingService implementation

        public Task NavigateTo(string route) {
            return Shell.Current.GoToAsync(route);
        }

        public Task GoBack() {
            return Shell.Current.Navigation.PopAsync();
        }
        public Task GoBackModal () {
            return Shell.Current.Navigation.PopModalAsync();
        }
        #endregion
    }
}
