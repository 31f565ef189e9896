// Stand-in for the NToastNotify package, which the package registry does not serve: only the four
// calls the controllers make. Messages are kept in TempData, so they survive a redirect, and the
// layout shows them as Bootstrap alerts.
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.ViewFeatures;

namespace NToastNotify
{
    public interface IToastNotification
    {
        void AddSuccessToastMessage(string message);
        void AddInfoToastMessage(string message);
        void AddWarningToastMessage(string message);
        void AddErrorToastMessage(string message);
    }

    public class ToastNotification : IToastNotification
    {
        /// <summary>TempData key of the pending messages, each "alert type|text".</summary>
        public const string Key = "Toasts";

        private readonly IHttpContextAccessor httpContextAccessor;
        private readonly ITempDataDictionaryFactory tempDataFactory;

        public ToastNotification(IHttpContextAccessor httpContextAccessor, ITempDataDictionaryFactory tempDataFactory)
        {
            this.httpContextAccessor = httpContextAccessor;
            this.tempDataFactory = tempDataFactory;
        }

        public void AddSuccessToastMessage(string message) => Add("success", message);
        public void AddInfoToastMessage(string message) => Add("info", message);
        public void AddWarningToastMessage(string message) => Add("warning", message);
        public void AddErrorToastMessage(string message) => Add("danger", message);

        private void Add(string type, string message)
        {
            var tempData = tempDataFactory.GetTempData(httpContextAccessor.HttpContext);
            var messages = tempData.Peek(Key) as string[] ?? new string[0];
            tempData[Key] = messages.Append(type + "|" + message).ToArray();
        }
    }
}
