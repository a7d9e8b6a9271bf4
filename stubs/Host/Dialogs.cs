// The phone's stand-in: alerts, action sheets and prompts (Xamarin.Forms' and Acr.UserDialogs'),
// printed when they open and answered by the user with `answer`.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ObneLin.Host
{
    /// <summary>An open dialog: its line, and what an answer does (false: not a valid answer).</summary>
    public sealed class Dialog
    {
        public string Line;
        public Func<string, bool> Answer;
    }

    public static class Dialogs
    {
        static readonly List<Dialog> _open = new List<Dialog>();
        static readonly object _owner = new object();

        public static bool AnyOpen { get { lock (_open) return _open.Count > 0; } }
        public static List<string> Lines { get { lock (_open) return _open.Select(d => d.Line).ToList(); } }

        public static void Clear() { lock (_open) _open.Clear(); }

        public static void Open(Dialog dialog)
        {
            lock (_open) _open.Add(dialog);
            Console.Out.WriteLine(dialog.Line);
        }

        /// <summary>Answers the dialog opened last.</summary>
        public static void Answer(string text)
        {
            Dialog dialog;
            lock (_open) dialog = _open.LastOrDefault();
            if (dialog == null)
            {
                Console.Out.WriteLine("[error] no dialog is open");
                return;
            }
            lock (_open) _open.Remove(dialog);
            if (!dialog.Answer(text))
            {
                lock (_open) _open.Add(dialog);
                Console.Out.WriteLine($"[error] \"{text}\" is not an answer of: {dialog.Line}");
            }
        }

        internal static bool Is(string a, string b) => a != null && string.Equals(a.Trim(), b?.Trim(), StringComparison.OrdinalIgnoreCase);

        /// <summary>The dialogs Page.DisplayAlert/DisplayActionSheet/DisplayPromptAsync send.</summary>
        public static void Subscribe()
        {
            MessagingCenter.Subscribe<Page, AlertArguments>(_owner, Page.AlertSignalName, (page, a) => Open(new Dialog
            {
                Line = $"[alert] {a.Title}: {a.Message} [{(a.Accept == null ? "" : a.Accept + "/")}{a.Cancel}]",
                Answer = text =>
                {
                    // Any answer other than the Accept text counts as the cancel choice, whereas a
                    // real alert offers only its two buttons.
                    a.SetResult(Is(a.Accept, text));
                    return true;
                }
            }));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(_owner, Page.ActionSheetSignalName, (page, a) =>
                Open(Sheet(a.Title, a.Cancel, a.Destruction, a.Buttons, a.SetResult)));
            MessagingCenter.Subscribe<Page, PromptArguments>(_owner, Page.PromptSignalName, (page, a) => Open(new Dialog
            {
                Line = $"[prompt] {a.Title}: {a.Message}",
                Answer = text =>
                {
                    a.SetResult(Is(text, "cancel") || Is(text, a.Cancel) ? null : text);
                    return true;
                }
            }));
            MessagingCenter.Subscribe<Page, bool>(_owner, Page.BusySetSignalName, (page, busy) =>
                Console.Out.WriteLine($"[page busy] {(busy ? "on" : "off")}"));
        }

        public static Dialog Sheet(string title, string cancel, string destruction, IEnumerable<string> buttons, Action<string> result)
        {
            var choices = new[] { destruction }.Concat(buttons ?? Enumerable.Empty<string>()).Concat(new[] { cancel })
                .Where(c => c != null).ToList();
            return new Dialog
            {
                Line = $"[action sheet] {title}: {string.Join(" | ", choices)}",
                Answer = text =>
                {
                    int index = Phone.Match(choices, text);
                    if (index < 0 && !Is(text, "cancel")) return false;
                    result(index < 0 ? cancel : choices[index]);
                    return true;
                }
            };
        }
    }

    /// <summary>Acr.UserDialogs as the phone shows it: toasts print, prompts and action sheets
    /// wait for `answer` (`answer cancel` cancels a prompt).</summary>
    sealed class HostUserDialogs : IUserDialogs
    {
        public IDisposable Toast(ToastConfig config)
        {
            Console.Out.WriteLine($"[toast] {config.Message}");
            // Disposing the returned object does nothing here, whereas in Acr.UserDialogs it
            // dismisses the toast.
            return new Done();
        }

        public Task<PromptResult> PromptAsync(PromptConfig config)
        {
            var result = new TaskCompletionSource<PromptResult>();
            Dialogs.Open(new Dialog
            {
                Line = $"[prompt] {config.Title}: {config.Message}",
                Answer = text =>
                {
                    bool cancel = Dialogs.Is(text, "cancel") || Dialogs.Is(text, config.CancelText);
                    result.TrySetResult(new PromptResult(!cancel, cancel ? "" : text));
                    return true;
                }
            });
            return result.Task;
        }

        public Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons)
        {
            var result = new TaskCompletionSource<string>();
            // The cancelToken is ignored, so cancelling it leaves the sheet open, unlike
            // Acr.UserDialogs, which dismisses the sheet.
            Dialogs.Open(Dialogs.Sheet(title, cancel, destructive, buttons, choice => result.TrySetResult(choice)));
            return result.Task;
        }

        sealed class Done : IDisposable { public void Dispose() { } }
    }
}
