/*
 * Exposes the displayed values of a compact temperature grid as bindable properties: signal, unit,
 * temperature, decimal part and a Microcharts chart. Each CLR property wraps GetValue/SetValue on
 * its static BindableProperty. The unit gets a text prefix when stored, and the decimal part gets
 * one when read.
 */
using Microcharts;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FreezerReader.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RadialChartTemperatureSmall : Grid
    {
        public static readonly BindableProperty SignalProperty = BindableProperty.Create(
           "Signal",
           typeof(string),
           typeof(RadialChartTemperatureSmall)
        );

        /// <summary>
        /// Registered under the name "Unit", matching the CLR property that wraps it.
        /// </summary>
        public static readonly BindableProperty CunitProperty = BindableProperty.Create(
           "Unit",
           typeof(string),
           typeof(RadialChartTemperatureSmall)
        );

        public static readonly BindableProperty TemperatureProperty = BindableProperty.Create(
           "Temperature",
           typeof(string),
           typeof(RadialChartTemperatureSmall)
        );

        public static readonly BindableProperty DotDecimalProperty = BindableProperty.Create(
           "DotDecimal",
           typeof(string),
           typeof(RadialChartTemperatureSmall)
        );

        public static readonly BindableProperty RadialChartProperty = BindableProperty.Create(
           "RadialChart",
           typeof(Chart),
           typeof(RadialChartTemperatureSmall)
        );

        public RadialChartTemperatureSmall()
        {
            InitializeComponent();
        }

        public string Signal
        {
            set { SetValue(SignalProperty, value); }
            get { return (string)GetValue(SignalProperty); }
        }

        public string Unit
        {
            // Stores the unit with a leading degree sign, so "C" becomes "ºC", and assigning Unit
            // back to itself adds a second sign; bindings calling SetValue directly skip this
            // prefix.
            set { SetValue(CunitProperty, "º" + value); }
            get { return (string)GetValue(CunitProperty); }
        }

        public string Temperature
        {
            set { SetValue(TemperatureProperty, value); }
            get { return (string)GetValue(TemperatureProperty); }
        }

        public string DotDecimal
        {
            set { SetValue(DotDecimalProperty, value); }
            // The dot is added only on read: a stored "5" reads as ".5", and an unset value reads
            // as ".".
            get { return "." + GetValue(DotDecimalProperty); }
        }

        public Chart RadialChart
        {
            set { SetValue(RadialChartProperty, value); }
            get { return (Chart)GetValue(RadialChartProperty); }
        }
    }
}
