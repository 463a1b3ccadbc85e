/*
 * Defines a Grid-based control that exposes four string bindable properties and one Microcharts
 * Chart property for callers to set or bind. The class holds no logic beyond storing these values,
 * and its constructor loads the compiled XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Microcharts;
using Microcharts.Forms;
using SkiaSharp;

namespace FreezerReader.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RadialChartTemperatureBig : Grid
	{
        /// <summary>
        /// Registered with no default value or change callback, so Signal stays null until set and
        /// this class never reacts to changes.
        /// </summary>
        public static readonly BindableProperty SignalProperty =
            BindableProperty.Create("Signal", typeof(string), typeof(RadialChartTemperatureBig));
        public string Signal
        {
            get { return (string)GetValue(SignalProperty); }
            set { SetValue(SignalProperty, value);}
        }

        /// <summary>
        /// The registered name is "Unit", matching the Unit wrapper, so bindings target "Unit" even
        /// though the field is named CunitProperty.
        /// </summary>
        public static readonly BindableProperty CunitProperty =
            BindableProperty.Create("Unit", typeof(string), typeof(RadialChartTemperatureBig));
        public string Unit
        {
            get { return (string)GetValue(CunitProperty); }
            set { SetValue(CunitProperty, value); }
        }

        /// <summary>
        /// Temperature and DotDecimal are plain strings, so any number formatting or splitting must
        /// happen before they are set.
        /// </summary>
        public static readonly BindableProperty TemperatureProperty =
            BindableProperty.Create("Temperature", typeof(string), typeof(RadialChartTemperatureBig));
        public string Temperature
        {
            get { return (string)GetValue(TemperatureProperty); }
            set { SetValue(TemperatureProperty, value); }
        }

        public static readonly BindableProperty DotDecimalProperty =
            BindableProperty.Create("DotDecimal", typeof(string), typeof(RadialChartTemperatureBig));
        public string DotDecimal
        {
            get { return (string)GetValue(DotDecimalProperty); }
            set { SetValue(DotDecimalProperty, value); }
        }

        public static readonly BindableProperty RadialChartProperty =
            BindableProperty.Create("RadialChart", typeof(Chart), typeof(RadialChartTemperatureBig));
        public Chart RadialChart
        {
            get { return (Chart)GetValue(RadialChartProperty); }
            set { SetValue(RadialChartProperty, value); }
        }

        public RadialChartTemperatureBig()
		{
			InitializeComponent ();
		}
	}
}
