/*
 * Members shared by view models: internet availability, error message and unread notification
 * count, plus commands for connectivity checks, bug reports and notifications.
 */
using MvvmCross.Commands;

namespace LorreVo.Core.Contracts.ViewModels
{
  public interface IBaseViewModel
  {
	  bool IsInternetAvailable { get; set; }
	  string ErrorMessage { get; set; }
	  int UnreadNotificationsCount { get; set; }
	  IMvxCommand InternetCheckCommand { get; }
	  IMvxCommand OpenBugReportCommand { get; }
	  IMvxCommand OpenNotificationsCommand { get; }

	  int GetUnreadNotificationCount();
  }
}
