/*
 * Exposes an HttpClient set up for authorized requests.
 */
using System.Net.Http;

namespace LorreVo.Core.Contracts.Services
{
	public interface IHttpClientWithAuthorization
	{
		HttpClient HttpClient { get; }
	}
}
