// Stand-in for Syncfusion's SfTreeView (Syncfusion.SfTreeView.XForms, not served here): it builds nodes
// from ItemsSource and each item's ChildPropertyName collection, shows the expanded ones with
// ItemTemplate (a ViewCell or a View), and raises ItemTapped when a row is tapped.
using System;
using System.Collections;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Syncfusion.XForms.TreeView
{
    public enum AutoExpandMode { None, RootNodesExpanded, AllNodesExpanded }

    public class TreeViewNode
    {
        readonly SfTreeView _Owner;
        bool _IsExpanded;

        internal TreeViewNode(SfTreeView owner, object content, int level)
        {
            _Owner = owner;
            Content = content;
            Level = level;
        }

        public object Content { get; }
        public int Level { get; }
        public List<TreeViewNode> ChildNodes { get; } = new List<TreeViewNode>();

        public bool IsExpanded
        {
            get => _IsExpanded;
            set { _IsExpanded = value; _Owner.Refresh(); }
        }
    }

    public class ItemTappedEventArgs : EventArgs
    {
        public TreeViewNode Node { get; internal set; }
    }

    public class SfTreeView : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfTreeView), null,
            propertyChanged: (b, o, n) => ((SfTreeView)b).BuildNodes());

        readonly StackLayout _Rows = new StackLayout { Spacing = 0 };

        public SfTreeView() => Content = new ScrollView { Content = _Rows };

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get; set; }
        public double ItemHeight { get; set; } = 40;
        public double Indentation { get; set; } = 30;
        public double ExpanderWidth { get; set; } = 40;
        public string ChildPropertyName { get; set; }
        public AutoExpandMode AutoExpandMode { get; set; }
        public List<TreeViewNode> Nodes { get; } = new List<TreeViewNode>();

        public event EventHandler<ItemTappedEventArgs> ItemTapped;

        void BuildNodes()
        {
            Nodes.Clear();
            if (ItemsSource != null)
                foreach (var item in ItemsSource)
                    Nodes.Add(CreateNode(item, 0));
            Refresh();
        }

        TreeViewNode CreateNode(object content, int level)
        {
            var node = new TreeViewNode(this, content, level);
            var children = string.IsNullOrEmpty(ChildPropertyName) ? null : content?.GetType().GetProperty(ChildPropertyName)?.GetValue(content) as IEnumerable;
            if (children != null)
                foreach (var child in children)
                    node.ChildNodes.Add(CreateNode(child, level + 1));
            return node;
        }

        internal void Refresh()
        {
            _Rows.Children.Clear();
            foreach (var node in Nodes)
                AddRows(node);
        }

        void AddRows(TreeViewNode node)
        {
            var content = ItemTemplate?.CreateContent();
            var view = (content as ViewCell)?.View ?? content as View ?? new Label { Text = node.Content?.ToString() };
            view.BindingContext = node.Content;
            view.HeightRequest = ItemHeight;
            view.Margin = new Thickness(node.Level * Indentation, 0, 0, 0);
            var tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) => ItemTapped?.Invoke(this, new ItemTappedEventArgs { Node = node });
            view.GestureRecognizers.Add(tap);
            _Rows.Children.Add(view);
            if (node.IsExpanded)
                foreach (var child in node.ChildNodes)
                    AddRows(child);
        }
    }
}
