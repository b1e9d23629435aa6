/*
 * Returns the device's default name, language and region as strings.
 */
namespace LorreVo.Core.Contracts.Services
{
	public interface IDeviceInformationService
	{
		string GetDeviceDefaultName();
		string GetDeviceLanguage();
		string GetDeviceRegion();
	}
}
