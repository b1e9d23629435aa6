// Replacement of the reporting web service: command-line start.
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Hosting;

namespace Backend
{
	public static class Program
	{
		public static async Task Main(string[] args)
		{
			var app = await Server.StartAsync(args);
			Console.WriteLine("Backend listening on " + string.Join(", ", app.Urls));
			await app.WaitForShutdownAsync();
		}
	}
}
