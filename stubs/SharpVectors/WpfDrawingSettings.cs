// Replacement for SharpVectors' WpfDrawingSettings, written from the callers in GraphicalEditor, ImageExhibition and DrawShape:
// they set both flags before handing the settings to FileSvgConverter. The converter's output already
// matches the values they set (no runtime types in the XAML, text as geometry).
namespace SharpVectors.Renderers.Wpf
{
    public class WpfDrawingSettings
    {
        public bool IncludeRuntime { get; set; }
        public bool TextAsGeometry { get; set; }
    }
}
