// Stand-in for AvalonEdit's TextEditor (ICSharpCode.AvalonEdit) and its XAML namespace
// http://icsharpcode.net/sharpdevelop/avalonedit: the callers only show plain text in it, so it is a text box.
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://icsharpcode.net/sharpdevelop/avalonedit", "ICSharpCode.AvalonEdit")]

namespace ICSharpCode.AvalonEdit
{
    public class TextEditor : TextBox
    {
    }
}
