// Stand-in for LightningChart's chart messages: what the chart reports, and how grave it is.
namespace Arction.Wpf.ChartingMVVM
{
    public enum MessageSeverity
    {
        Debug_L1,
        Debug_L2,
        Info,
        Warning,
        Error,
        Critial,
        Fatal
    }

    public class ChartMessageInfo
    {
        public ChartMessageInfo(MessageSeverity messageSeverity, string details)
        {
            MessageSeverity = messageSeverity;
            Details = details;
        }

        public MessageSeverity MessageSeverity { get; }

        public string Details { get; }

        public override string ToString() => $"{MessageSeverity}: {Details}";
    }

    public delegate void ChartMessageEventHandler(ChartMessageInfo info);
}
