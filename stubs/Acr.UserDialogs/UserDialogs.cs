// Stand-in for the Acr.UserDialogs package: toasts print, prompts and action sheets are answered by the Host (cancelled by default).
using System;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        IDisposable Toast(ToastConfig config);
        Task<PromptResult> PromptAsync(PromptConfig config);
        Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons);
    }

    public static class UserDialogs
    {
        // The Host sets its own implementation here.
        public static IUserDialogs Instance { get; set; } = new ConsoleUserDialogs();
    }

    public enum ToastPosition
    {
        Bottom,
        Top
    }

    public class ToastConfig
    {
        public ToastConfig(string message) => Message = message;

        public string Message { get; set; }
        public TimeSpan Duration { get; set; } = TimeSpan.FromSeconds(3);
        public Color? MessageTextColor { get; set; }
        public Color? BackgroundColor { get; set; }
        public ToastPosition Position { get; set; }

        public ToastConfig SetDuration(int millis)
        {
            Duration = TimeSpan.FromMilliseconds(millis);
            return this;
        }

        public ToastConfig SetBackgroundColor(Color color)
        {
            BackgroundColor = color;
            return this;
        }
    }

    public enum InputType
    {
        Default,
        Email,
        Name,
        Number,
        Phone
    }

    public class PromptConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string Text { get; set; }
        public string Placeholder { get; set; }
        public string OkText { get; set; }
        public string CancelText { get; set; }
        public bool IsCancellable { get; set; } = true;
        public int? MaxLength { get; set; }
        public InputType InputType { get; set; }
    }

    public class PromptResult
    {
        public PromptResult(bool ok, string text)
        {
            Ok = ok;
            Text = text;
        }

        public bool Ok { get; }
        public string Text { get; }
    }

    class ConsoleUserDialogs : IUserDialogs
    {
        public IDisposable Toast(ToastConfig config)
        {
            // This stub writes the message to the console and returns a handle that does nothing;
            // the real package shows a toast on screen.
            Console.Out.WriteLine("[toast] " + config.Message);
            return new Nothing();
        }

        /// <summary>
        /// This stub answers every prompt as cancelled, with empty text, without asking anyone; the
        /// real package waits for the user's input.
        /// </summary>
        public Task<PromptResult> PromptAsync(PromptConfig config) => Task.FromResult(new PromptResult(false, ""));

        public Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons) =>
            Task.FromResult(cancel);

        class Nothing : IDisposable
        {
            public void Dispose() { }
        }
    }
}
