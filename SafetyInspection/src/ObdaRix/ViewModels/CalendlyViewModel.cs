namespace ObdaRix.ViewModels
{
    /// <summary>The new user's details, carried from account creation through the profile to the What next page.</summary>
    public class CalendlyViewModel
    {
        public string Email { get; set; }
        public string CompanyName { get; set; }
        public string Password { get; set; }
        public string FullName { get; set; }
        public string Phone { get; set; }
    }
}
