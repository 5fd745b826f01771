// Stand-in for the event arguments that CefSharp's browser raises: only the members the launcher reads.
using System;

namespace CefSharp
{
    public class LoadingStateChangedEventArgs : EventArgs
    {
        public LoadingStateChangedEventArgs(bool isLoading) { IsLoading = isLoading; }
        public bool IsLoading { get; private set; }
    }

    public class TitleChangedEventArgs : EventArgs
    {
        public TitleChangedEventArgs(string title) { Title = title; }
        public string Title { get; private set; }
    }

    public class FrameLoadEndEventArgs : EventArgs
    {
        public FrameLoadEndEventArgs(IFrame frame) { Frame = frame; }
        public IFrame Frame { get; private set; }
    }

    // Declared for the launcher's handler: the stand-in runs no page script, so none is ever made.
    public class ConsoleMessageEventArgs : EventArgs
    {
        public LogSeverity Level { get; set; }
        public string Message { get; set; }
        public string Source { get; set; }
        public int Line { get; set; }
    }
}
