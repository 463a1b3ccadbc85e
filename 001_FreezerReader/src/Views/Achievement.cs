using FreezerReader.Controls;
using FreezerReader.Converters;
using Prism.Behaviors;
using Prism.Mvvm;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace FreezerReader.Views
{
    public partial class Achievement : ContentPage
    {
        /// <summary>
        /// The three order lists share grid row 2 and the same ListOrders source. Only their
        /// IsVisible paths differ (OptionModule, OptionModel, OptionDate), so the view model's
        /// flags decide which one shows.
        /// </summary>
        private ListView ListviewOrdersModule;
        private ListView ListviewOrdersModel;
        private ListView ListviewOrdersDate;

        // Loaders of the three list layouts' cells (XamlC's data template shape)
        private class OrderTemplate
        {
            internal Achievement root;
            /// <summary>
            /// Filled in after the loader is built, because the array holds the DataTemplate, which
            /// can only be created from the loader's own method.
            /// </summary>
            internal object[] parentValues;
        }

        private sealed class ModuleOrderTemplate : OrderTemplate
        {
            internal object LoadDataTemplate() => root.CreateModuleOrderCell();
        }

        private sealed class ModelOrderTemplate : OrderTemplate
        {
            internal object LoadDataTemplate() => root.CreateModelOrderCell();
        }

        public Achievement()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Resources must be added before CreateOrdersList runs, since it looks up
        /// "ItemTappedEventArgsConverter" by key and the indexer throws if it is absent. The busy
        /// overlay spans rows 0 to 2 and is added last, so it draws above the lists while IsBusy is
        /// true.
        /// </summary>
        private void InitializeComponent()
        {
            double subtitleSize = Device.GetNamedSize(NamedSize.Subtitle, typeof(Label));

            // Page resources
            var resources = new ResourceDictionary();
            Resources = resources;
            resources.Add("Inverter", new NegateBooleanConverter());
            resources.Add("ItemTappedEventArgsConverter", new ItemTappedEventArgsConverter().ProvideValue(null));

            var labelStyle = new Style(typeof(Label));
            labelStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.CenterAndExpand });
            labelStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.Black });
            labelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = subtitleSize });
            resources.Add(labelStyle);

            SetValue(ViewModelLocator.AutowireViewModelProperty, true);
            this.SetBinding(TitleProperty, "Title");

            // Toolbar
            var helpItem = new ToolbarItem { IconImageSource = "toolbar_question" };
            helpItem.SetBinding(MenuItem.CommandProperty, "Explanation");
            ToolbarItems.Add(helpItem);

            var syncItem = new ToolbarItem();
            syncItem.SetBinding(MenuItem.IconImageSourceProperty, "RefreshIcon");
            syncItem.SetBinding(MenuItem.CommandProperty, "SynchCommand");
            ToolbarItems.Add(syncItem);

            var rootLayout = new StackLayout();

            var mainGrid = new Grid();
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(85) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            // Progress
            var progressGrid = new Grid();
            Grid.SetRow(progressGrid, 0);

            var percentLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 15, 0, 0)
            };
            percentLayout.Children.Add(new Label { Text = Translate("lblPercentExec"), FontAttributes = FontAttributes.Bold });
            var percentLabel = new Label { FontAttributes = FontAttributes.Bold };
            percentLabel.SetBinding(Label.TextProperty, "PercentDone");
            percentLayout.Children.Add(percentLabel);
            progressGrid.Children.Add(percentLayout);

            var progressBar = new CustomProgressBar
            {
                WidthRequest = 250,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                HeightRequest = 30,
                Margin = new Thickness(0, 30, 0, 0)
            };
            progressBar.SetBinding(ProgressBar.ProgressProperty, "ProgressPercent");
            progressGrid.Children.Add(progressBar);
            mainGrid.Children.Add(progressGrid);

            // Column headers
            var headerGrid = new Grid { BackgroundColor = Color.DarkGray };
            Grid.SetRow(headerGrid, 1);
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(70) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(65) });

            AddHeaderCell(headerGrid, 0, new Label
            {
                Text = Translate("lblStatusSel"),
                HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold
            }, "TextHeaderStatus", "CommandOrderByStatus", subtitleSize);

            AddHeaderCell(headerGrid, 1, new Label
            {
                Text = Translate("HeaderLocal"),
                HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                Padding = new Thickness(-5, 0, 0, 0)
            }, "TextHeaderLocal", "CommandOrderByLocal", subtitleSize);

            AddHeaderCell(headerGrid, 2, new Label
            {
                Text = Translate("lblModule"),
                Padding = new Thickness(4, 0, 4, 0),
                FontAttributes = FontAttributes.Bold
            }, "TextHeaderModule", "CommandOrderByOption", subtitleSize);

            AddHeaderCell(headerGrid, 3, new Label
            {
                Text = "▶",
                Padding = new Thickness(8, 0, -2, 0)
            }, "TextHeaderModule", "CommandOptionByUser", subtitleSize);

            AddHeaderCell(headerGrid, 4, new Label
            {
                Text = Translate("lblSensorSel"),
                HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold
            }, "TextHeaderStatus", "CommandOrderBySensor", subtitleSize);

            mainGrid.Children.Add(headerGrid);

            // Order lists
            ListviewOrdersModule = CreateOrdersList("OptionModule");
            var moduleLoader = new ModuleOrderTemplate { root = this };
            var moduleTemplate = new DataTemplate(moduleLoader.LoadDataTemplate);
            moduleLoader.parentValues = new object[] { moduleTemplate, ListviewOrdersModule, mainGrid, rootLayout, this };
            ListviewOrdersModule.ItemTemplate = moduleTemplate;
            mainGrid.Children.Add(ListviewOrdersModule);

            ListviewOrdersModel = CreateOrdersList("OptionModel");
            var modelLoader = new ModelOrderTemplate { root = this };
            var modelTemplate = new DataTemplate(modelLoader.LoadDataTemplate);
            modelLoader.parentValues = new object[] { modelTemplate, ListviewOrdersModel, mainGrid, rootLayout, this };
            ListviewOrdersModel.ItemTemplate = modelTemplate;
            mainGrid.Children.Add(ListviewOrdersModel);

            ListviewOrdersDate = CreateOrdersList("OptionDate");
            var dateLoader = new DateOrderTemplate { root = this };
            var dateTemplate = new DataTemplate(dateLoader.LoadDataTemplate);
            dateLoader.parentValues = new object[] { dateTemplate, ListviewOrdersDate, mainGrid, rootLayout, this };
            ListviewOrdersDate.ItemTemplate = dateTemplate;
            mainGrid.Children.Add(ListviewOrdersDate);

            INameScope nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);
            RegisterListName(nameScope, "ListviewOrdersModule", ListviewOrdersModule);
            RegisterListName(nameScope, "ListviewOrdersModel", ListviewOrdersModel);
            RegisterListName(nameScope, "ListviewOrdersDate", ListviewOrdersDate);

            // Busy overlay
            var busyGrid = new Grid { BackgroundColor = Color.LightGray };
            Grid.SetRow(busyGrid, 0);
            Grid.SetRowSpan(busyGrid, 3);
            busyGrid.SetBinding(VisualElement.IsVisibleProperty, "IsBusy");
            busyGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            busyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(150) });
            busyGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var busyIndicator = new ActivityIndicator { Color = Color.SteelBlue, Margin = new Thickness(20) };
            Grid.SetRow(busyIndicator, 1);
            busyIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsBusy");
            busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");
            busyGrid.Children.Add(busyIndicator);
            mainGrid.Children.Add(busyGrid);

            rootLayout.Children.Add(mainGrid);
            Content = rootLayout;
        }

        /// <summary>
        /// The label's 40 height matches header row 1. Column 3 reuses column 2's TextHeaderModule
        /// colour, and column 4 reuses column 0's TextHeaderStatus, so each pair changes colour
        /// together.
        /// </summary>
        private static void AddHeaderCell(Grid headerGrid, int column, Label label, string colorPath, string commandPath, double fontSize)
        {
            var cell = new Grid();
            Grid.SetColumn(cell, column);

            label.VerticalTextAlignment = TextAlignment.Center;
            label.HeightRequest = 40;
            label.FontSize = fontSize;
            label.SetBinding(Label.TextColorProperty, colorPath);

            var tap = new TapGestureRecognizer();
            tap.SetBinding(TapGestureRecognizer.CommandProperty, commandPath);
            label.GestureRecognizers.Add(tap);

            cell.Children.Add(label);
            headerGrid.Children.Add(cell);
        }

        private ListView CreateOrdersList(string visibilityPath)
        {
            var listView = new ListView
            {
                RowHeight = 60,
                BackgroundColor = Color.White,
                SeparatorColor = Color.Gray,
                VerticalOptions = LayoutOptions.Fill
            };
            Grid.SetRow(listView, 2);
            listView.SetBinding(VisualElement.IsVisibleProperty, visibilityPath);
            listView.SetBinding(ListView.ItemsSourceProperty, "ListOrders");
            // The TwoWay binding lets a tap write Selected back to the view model, and lets the
            // view model set or clear the highlighted row.
            listView.SetBinding(ListView.SelectedItemProperty, "Selected", BindingMode.TwoWay);

            var tapBehavior = new EventToCommandBehavior
            {
                EventName = "ItemTapped",
                EventArgsConverter = (IValueConverter)Resources["ItemTappedEventArgsConverter"]
            };
            tapBehavior.SetBinding(EventToCommandBehavior.CommandProperty, "SelecOrderCommand");
            listView.Behaviors.Add(tapBehavior);
            return listView;
        }

        private static void RegisterListName(INameScope nameScope, string name, ListView listView)
        {
            nameScope.RegisterName(name, listView);
            // An existing StyleId is kept; the registered name fills it only when it is still
            // null.
            if (listView.StyleId == null)
            {
                listView.StyleId = name;
            }
        }

        private static string Translate(string key)
        {
            // Calls the markup extension directly with a null service provider and casts its
            // result to string.
            return (string)new TranslateExtension { Text = key }.ProvideValue(null);
        }
    }
}
