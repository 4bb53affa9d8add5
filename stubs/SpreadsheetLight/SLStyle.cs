// Stand-in for SpreadsheetLight's SLStyle, which NuGet does not serve here: only the number format
// that ChannelPointRecorder sets.
namespace SpreadsheetLight
{
    public class SLStyle
    {
        public string FormatCode { get; set; }
    }
}
