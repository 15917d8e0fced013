/*
 * Pairs views exposing a ListView or ScrollView with view models holding such a view. A view model
 * reaches the control through its settable View property, which is assigned after construction.
 */
using Microsoft.Maui.Controls;
using CommunityToolkit.Maui.Core.Extensions;
using CommunityToolkit.Maui.Core.Primitives;
using CommunityToolkit.Maui.Primitives;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Controls.Shapes;

namespace ObdaRix.Services
{
    public interface IHasListView
    {
        public ListView LView { get; }
    }

    public interface IHasListViewModel
    {
        public IHasListView View { get; set; }
    }

    public interface IHasScrollView
    {
        public ScrollView SView { get; }
    }

    public interface IHasScrollViewModel
    {
        public IHasScrollView View { get; set; }
    }
}
