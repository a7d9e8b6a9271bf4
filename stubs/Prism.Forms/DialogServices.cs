// Stand-in for Prism.Forms' dialog services: IPageDialogService shows alerts on the page on top; IDialogService is
// only handed to view models that ask for it.
using System.Threading.Tasks;
using Prism.Services;
using Prism.Services.Dialogs;

namespace Prism.Services
{
    public interface IPageDialogService
    {
        Task DisplayAlertAsync(string title, string message, string cancelButton);
    }
}

namespace Prism.Services.Dialogs
{
    public interface IDialogService
    {
    }
}

namespace Prism
{
    sealed class PageDialogService : IPageDialogService
    {
        readonly PrismApplicationBase _app;

        public PageDialogService(PrismApplicationBase app)
        {
            _app = app;
        }

        public Task DisplayAlertAsync(string title, string message, string cancelButton) =>
            _app.TopPage.DisplayAlert(title, message, cancelButton);
    }

    sealed class DialogService : IDialogService
    {
    }
}
