// Stand-in for MaterialDesignThemes and MaterialDesignColors, which no registry here serves: only the
// members that 007's Main window uses, plain enough to let the window build and show.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using MaterialDesignThemes.Wpf;

[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]

namespace MaterialDesignColors
{
    /// <summary>A colour and the colour of text drawn on it.</summary>
    public struct ColorPair
    {
        public Color Color { get; }
        public Color ForegroundColor { get; }

        public ColorPair(Color color, Color foregroundColor)
        {
            Color = color;
            ForegroundColor = foregroundColor;
        }
    }
}

namespace MaterialDesignThemes.Wpf
{
    using MaterialDesignColors;

    public interface ITheme
    {
        ColorPair PrimaryMid { get; set; }
        Color SecondaryMid { get; set; }
        void SetPrimaryColor(Color color);
        void SetSecondaryColor(Color color);
    }

    internal class Theme : ITheme
    {
        public ColorPair PrimaryMid { get; set; } = new ColorPair(Colors.Purple, Colors.White);
        public Color SecondaryMid { get; set; } = Colors.Lime;
        public void SetPrimaryColor(Color color) => PrimaryMid = new ColorPair(color, PrimaryMid.ForegroundColor);
        public void SetSecondaryColor(Color color) => SecondaryMid = color;
    }

    /// <summary>Keeps the application's theme and puts its colours into the application's resources as brushes.</summary>
    public class PaletteHelper
    {
        private static ITheme _theme = new Theme();

        public ITheme GetTheme() => _theme;

        public void SetTheme(ITheme theme)
        {
            _theme = theme;
            var resources = Application.Current?.Resources;
            if (resources == null)
                return;
            resources["PrimaryHueMidBrush"] = new SolidColorBrush(theme.PrimaryMid.Color);
            resources["PrimaryHueMidForegroundBrush"] = new SolidColorBrush(theme.PrimaryMid.ForegroundColor);
            resources["SecondaryHueMidBrush"] = new SolidColorBrush(theme.SecondaryMid);
        }
    }

    public enum PackIconKind
    {
        WindowMinimize,
        WebcamStop,
        WebcamCheck
    }

    /// <summary>An icon drawn as a text glyph for its kind.</summary>
    public class PackIcon : TextBlock
    {
        public static readonly DependencyProperty KindProperty = DependencyProperty.Register(
            nameof(Kind), typeof(PackIconKind), typeof(PackIcon),
            new PropertyMetadata(PackIconKind.WindowMinimize, (icon, e) => ((PackIcon)icon).Text = Glyph((PackIconKind)e.NewValue)));

        public PackIconKind Kind
        {
            get => (PackIconKind)GetValue(KindProperty);
            set => SetValue(KindProperty, value);
        }

        public PackIcon()
        {
            Text = Glyph(Kind);
        }

        private static string Glyph(PackIconKind kind) => kind == PackIconKind.WindowMinimize ? "\u2013" : "\u25CF";
    }

    /// <summary>A hint for an input; the stand-in keeps it without drawing it.</summary>
    public static class HintAssist
    {
        public static readonly DependencyProperty HintProperty = DependencyProperty.RegisterAttached(
            "Hint", typeof(object), typeof(HintAssist), new PropertyMetadata(null));

        public static void SetHint(DependencyObject element, object value) => element.SetValue(HintProperty, value);

        public static object GetHint(DependencyObject element) => element.GetValue(HintProperty);
    }
}
