// Stands in for XamSvg (Xamarin.Forms SVG image): a view that keeps its SVG source and draws
// nothing, and the library's setting of the assembly that holds SVG resources.
using System.Reflection;
using Xamarin.Forms;

namespace XamSvg.Shared
{
    public static class Config
    {
        public static Assembly ResourceAssembly { get; set; }
    }
}

namespace XamSvg.XamForms
{
    public class SvgImage : View
    {
        public string Svg { get; set; }
    }
}
