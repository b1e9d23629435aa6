/*
 * HTTP contract covering GET, returning T or a stream, and POST of string content, with or without
 * a typed result. Every call takes a cancellation token.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace LorreVo.Core.Contracts.Services
{
  public interface IWebRequestService
  {
		Task<T> GetAsync<T>(string url, CancellationToken cancellationToken);
		Task PostAsync(string url, string content, CancellationToken cancellationToken);
	  Task<T> PostAsync<T>(string url, string content, CancellationToken cancellationToken);
		Task<Stream> GetStreamAsync(string url, CancellationToken cancellationToken);
  }
}
