/*
 * Builds the inspection sub-category page in code. It registers a name scope, sets a new view
 * model as the binding context, and configures the Shell title view and back-button behavior. It
 * also wires the page's appearing and disappearing events to view-model commands. The visible
 * layout is a five-row grid placed inside a wait-indicating layout. Three helpers support the
 * construction: CreateCommandBehavior turns an event into a command call, Translate yields a
 * binding for a localized key, and FindResource searches page then application resources.
 */
using System.Collections.ObjectModel;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Layouts;
using SafetyInspection.Helpers;
using SafetyInspection.ViewModels;
using Quararel.Maui.Behaviors;
using Quararel.Maui.Controls;

namespace SafetyInspection.Views;

public partial class InspectSubCatPage : ContentPage
{
	private void InitializeContent()
	{
		// Reuses a name scope already attached to the page, or creates one, and registers the page
		// as "this" only when that name is not yet present, so the same name is never registered
		// twice in the scope.
		var nameScope = NameScope.GetNameScope(this) ?? new NameScope();
		NameScope.SetNameScope(this, nameScope);
		if (nameScope.FindByName("this") == null)
			nameScope.RegisterName("this", this);
		if (StyleId == null)
			StyleId = "this";

		// Every string-path binding below, such as "Name", "IsBusy" or "Comment", is resolved
		// against this view model instance.
		BindingContext = new InspectSubCatViewModel();

		var titleView = new ContentView();
		// If the resource key is missing, FindResource returns null and the title view is left
		// without content.
		titleView.SetValue(ContentView.ContentProperty, FindResource("HeaderTitleGridForSubPages"));
		Shell.SetTitleView(this, titleView);

		var backButtonBehavior = new BackButtonBehavior
		{
			CommandParameter = BackNavigationSource.ShellNavigation
		};
		// The command is bound by path to BackButtonCommand, and the fixed parameter tells that
		// command the back request came from Shell navigation.
		backButtonBehavior.SetBinding(BackButtonBehavior.CommandProperty, "BackButtonCommand");
		Shell.SetBackButtonBehavior(this, backButtonBehavior);

		// Each lifecycle event invokes the view-model command with the matching name, through an
		// event-to-command behavior.
		Behaviors.Add(CreateCommandBehavior("Appearing", "PageAppearingCommand"));
		Behaviors.Add(CreateCommandBehavior("Disappearing", "PageDisappearingCommand"));

		var waitLayout = new WaitIndicatingLayout();
		waitLayout.SetBinding(WaitIndicatingLayout.IsBusyProperty, "IsBusy");
		waitLayout.SetValue(WaitIndicatingLayout.MessageColorProperty, FindResource("Primary"));
		// Translate returns a binding rather than a string, so localized text is attached with
		// SetBinding instead of SetValue.
		waitLayout.SetBinding(WaitIndicatingLayout.BusyMessageProperty, Translate("PleaseWait"));
		waitLayout.SetValue(WaitIndicatingLayout.ActivityIndicatorColorProperty, FindResource("Primary"));

		// Rows hold, in order, the name, the unchecked-items notice, the column header, the
		// scrolling items and comment, and the buttons. Only row 3 is star-sized, so it takes the
		// leftover height while the other rows keep their natural size.
		var mainGrid = new Grid
		{
			BackgroundColor = Colors.White,
			Padding = new Thickness(0, 0, 0, 0),
			RowDefinitions =
			{
				new RowDefinition(GridLength.Auto),
				new RowDefinition(GridLength.Auto),
				new RowDefinition(GridLength.Auto),
				new RowDefinition(GridLength.Star),
				new RowDefinition(GridLength.Auto)
			}
		};
		// With AbsoluteLayoutFlags.All, the rectangle (0,0,1,1) is read proportionally, giving
		// full width and height inside an absolute-layout parent.
		AbsoluteLayout.SetLayoutBounds(mainGrid, new Rect(0, 0, 1, 1));
		AbsoluteLayout.SetLayoutFlags(mainGrid, AbsoluteLayoutFlags.All);

		var nameLabel = new Label
		{
			HorizontalOptions = LayoutOptions.Center,
			HorizontalTextAlignment = TextAlignment.Center,
			TextColor = Colors.Black,
			TextDecorations = TextDecorations.None
		};
		Grid.SetRow(nameLabel, 0);
		nameLabel.SetBinding(Label.TextProperty, "Name");
		nameLabel.SetValue(VisualElement.StyleProperty, FindResource("Standard_Label"));
		nameLabel.FontSize = Device.GetNamedSize(NamedSize.Title, typeof(Label));
		mainGrid.Children.Add(nameLabel);

		var uncheckedItemsLabel = new Label
		{
			HorizontalOptions = LayoutOptions.Center,
			HorizontalTextAlignment = TextAlignment.Center,
			TextColor = Colors.Red,
			TextDecorations = TextDecorations.None
		};
		Grid.SetRow(uncheckedItemsLabel, 1);
		uncheckedItemsLabel.SetBinding(Label.TextProperty, Translate("LblUncheckedItems"));
		uncheckedItemsLabel.SetValue(VisualElement.StyleProperty, FindResource("Standard_Label"));
		uncheckedItemsLabel.FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label));
		mainGrid.Children.Add(uncheckedItemsLabel);

		// The first row is one unit tall and holds a black rule. The second row, 30 units tall,
		// holds the Yes, item and No labels. The star middle column takes whatever width the two
		// auto columns leave.
		var headerGrid = new Grid
		{
			RowSpacing = 0,
			ColumnDefinitions =
			{
				new ColumnDefinition(GridLength.Auto),
				new ColumnDefinition(new GridLength(60, GridUnitType.Star)),
				new ColumnDefinition(GridLength.Auto)
			},
			RowDefinitions =
			{
				new RowDefinition(new GridLength(1)),
				new RowDefinition(new GridLength(30))
			}
		};
		Grid.SetRow(headerGrid, 2);
		headerGrid.SetValue(VisualElement.StyleProperty, FindResource("ListViewHeaderGridStyle"));

		var headerLine = new BoxView
		{
			BackgroundColor = Colors.Black,
			HorizontalOptions = LayoutOptions.FillAndExpand
		};
		Grid.SetRow(headerLine, 0);
		// Spanning all three columns stretches the rule across the whole header.
		Grid.SetColumnSpan(headerLine, 3);
		headerGrid.Children.Add(headerLine);

		var yesLabel = new Label
		{
			Margin = new Thickness(12, 0, 0, 0),
			HorizontalOptions = LayoutOptions.Start
		};
		Grid.SetRow(yesLabel, 1);
		Grid.SetColumn(yesLabel, 0);
		yesLabel.SetBinding(Label.TextProperty, Translate("LblYes"));
		yesLabel.SetValue(VisualElement.StyleProperty, FindResource("ListViewHeaderLabelStyle"));
		yesLabel.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
		var yesAllTap = new TapGestureRecognizer();
		// The binding uses the page as its source with the path BindingContext.YesAllCommand. This
		// reaches the view model directly instead of relying on the recognizer's own binding
		// context.
		yesAllTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.YesAllCommand", source: this));
		yesLabel.GestureRecognizers.Add(yesAllTap);
		headerGrid.Children.Add(yesLabel);

		var inspectionItemLabel = new Label
		{
			HorizontalOptions = LayoutOptions.Center
		};
		Grid.SetRow(inspectionItemLabel, 1);
		Grid.SetColumn(inspectionItemLabel, 1);
		inspectionItemLabel.SetBinding(Label.TextProperty, Translate("LblInspectionItem"));
		inspectionItemLabel.SetValue(VisualElement.StyleProperty, FindResource("ListViewHeaderLabelStyle"));
		inspectionItemLabel.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
		headerGrid.Children.Add(inspectionItemLabel);

		var noLabel = new Label
		{
			Margin = new Thickness(0, 0, 12, 0),
			HorizontalOptions = LayoutOptions.End
		};
		Grid.SetRow(noLabel, 1);
		Grid.SetColumn(noLabel, 2);
		noLabel.SetBinding(Label.TextProperty, Translate("LblNo"));
		noLabel.SetValue(VisualElement.StyleProperty, FindResource("ListViewHeaderLabelStyle"));
		noLabel.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
		var noAllTap = new TapGestureRecognizer();
		// Mirrors the Yes header: tapping No invokes NoAllCommand on the page's view model.
		noAllTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.NoAllCommand", source: this));
		noLabel.GestureRecognizers.Add(noAllTap);
		headerGrid.Children.Add(noLabel);

		mainGrid.Children.Add(headerGrid);

		var scrollView = new ScrollView
		{
			HorizontalOptions = LayoutOptions.FillAndExpand,
			VerticalOptions = LayoutOptions.FillAndExpand,
			Orientation = ScrollOrientation.Vertical,
			Padding = new Thickness(5, 5, 5, 5)
		};
		Grid.SetRow(scrollView, 3);

		// Placing the sub-category list and the comment box in one grid inside the ScrollView
		// makes them scroll together.
		var contentGrid = new Grid
		{
			Margin = new Thickness(0, 0, 0, 0),
			RowDefinitions =
			{
				new RowDefinition(GridLength.Auto),
				new RowDefinition(GridLength.Auto)
			}
		};

		var subCategoryStack = new StackLayout
		{
			Margin = new Thickness(0, 0, 0, 0),
			Orientation = StackOrientation.Vertical,
			VerticalOptions = LayoutOptions.FillAndExpand
		};
		Grid.SetRow(subCategoryStack, 0);
		// BindableLayout creates one child from the template for each item in SubCategories. If
		// the resource is missing, the cast of null yields a null template rather than throwing.
		subCategoryStack.SetBinding(BindableLayout.ItemsSourceProperty, "SubCategories");
		var subCategoryTemplate = (DataTemplate)FindResource("LoadDataTemplate");
		BindableLayout.SetItemTemplate(subCategoryStack, subCategoryTemplate);
		contentGrid.Children.Add(subCategoryStack);

		var commentBox = new TextBox();
		Grid.SetRow(commentBox, 1);
		// The two-way binding writes edits back to Comment, and the box accepts at most 5000
		// characters.
		commentBox.SetBinding(TextBox.EditorInputProperty, "Comment", BindingMode.TwoWay);
		commentBox.SetValue(TextBox.IsMultilineProperty, true);
		commentBox.SetBinding(PrimaryControlBase.HeaderTextProperty, Translate("LblCategoryComments"));
		commentBox.SetValue(TextBox.MaxLengthProperty, 5000);
		commentBox.SetValue(TextBox.KeyboardLayoutProperty, Keyboard.Text);
		contentGrid.Children.Add(commentBox);

		scrollView.Content = contentGrid;
		mainGrid.Children.Add(scrollView);

		var buttonGrid = new Grid
		{
			Padding = new Thickness(0, 0, 0, 10),
			Margin = new Thickness(0, 0, 0, 10),
			RowDefinitions =
			{
				new RowDefinition(GridLength.Auto)
			},
			ColumnDefinitions =
			{
				new ColumnDefinition(new GridLength(50, GridUnitType.Star)),
				new ColumnDefinition(new GridLength(50, GridUnitType.Star))
			}
		};
		// Buttons sit in two equal 50-star columns, with Update on the left and Cancel on the
		// right.
		Grid.SetRow(buttonGrid, 4);

		var updateButton = new Button
		{
			WidthRequest = 170
		};
		Grid.SetRow(updateButton, 0);
		Grid.SetColumn(updateButton, 0);
		updateButton.SetBinding(Button.CommandProperty, "UpdatCommand");
		updateButton.SetBinding(Button.TextProperty, Translate("BtnUpdate"));
		updateButton.SetValue(VisualElement.StyleProperty, FindResource("Btn_Green_Submit"));
		buttonGrid.Children.Add(updateButton);

		var cancelButton = new Button
		{
			WidthRequest = 170
		};
		Grid.SetRow(cancelButton, 0);
		Grid.SetColumn(cancelButton, 1);
		cancelButton.SetBinding(Button.CommandProperty, "CancelInspectionCommand");
		cancelButton.SetBinding(Button.TextProperty, Translate("BtnCancel"));
		cancelButton.SetValue(VisualElement.StyleProperty, FindResource("Btn_White_Submit"));
		buttonGrid.Children.Add(cancelButton);

		mainGrid.Children.Add(buttonGrid);

		// mainGrid is the wait layout's only child. While the bound IsBusy value is true, the wait
		// layout shows its indicator and translated message.
		waitLayout.Children.Add(mainGrid);
		Content = waitLayout;
	}

	/// <summary>
	/// Creates an InvokeCommandAction whose command is bound by path, then adds it to the
	/// behavior's Actions collection, obtained through GetValue and a cast. The behavior listens
	/// for the event with the given name; for example, ("Appearing", "PageAppearingCommand") runs
	/// that command each time the page appears.
	/// </summary>
	private static EventHandlerBehavior CreateCommandBehavior(string eventName, string commandPath)
	{
		var action = new InvokeCommandAction();
		action.SetBinding(InvokeCommandAction.CommandProperty, commandPath);

		var behavior = new EventHandlerBehavior();
		behavior.SetValue(EventHandlerBehavior.EventNameProperty, eventName);
		((Collection<IAction>)behavior.GetValue(BehaviorPropertiesBase.ActionsProperty)).Add(action);
		return behavior;
	}

	private static BindingBase Translate(string key)
	{
		// The extension is called directly with a null service provider, and the binding it
		// returns supplies the text for the given key.
		return new TranslateExtension { Text = key }.ProvideValue(null);
	}

	/// <summary>
	/// Looks in the page's own resources first, then in the application's resources. It returns
	/// null when neither has the key, or when no current application exists.
	/// </summary>
	private object FindResource(string key)
	{
		if (Resources.TryGetValue(key, out var value))
			return value;
		if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
			return value;
		return null;
	}
}
