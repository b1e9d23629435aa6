/*
 * Reports whether an internet connection is currently available.
 */
namespace LorreVo.Core.Contracts.Services
{
  public interface IConnectivityService
  {
	  bool IsInternetConnectionAvailable { get; }
  }
}
