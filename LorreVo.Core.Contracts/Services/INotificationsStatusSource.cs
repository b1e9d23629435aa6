/*
 * Returns the notifications status as an integer.
 */
namespace LorreVo.Core.Contracts.Services
{
  public interface INotificationsStatusSource
  {
    int GetNotificationsStatus();
  }
}
