/*
 * Wraps HTTP access tied to a Connection model: string-returning POST and GET, a file download
 * into a temp path, generic serialize and deserialize helpers, a typed POST, disposal and a
 * settable Timeout.
 */
using PriraLix.MobileErp.Models;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace PriraLix.MobileErp
{
	public interface IHttpClient
	{
		Task<string> PostAsync(string requestUri, HttpContent content, Connection conn, bool isSendingFile = false, bool ignoreConnectionError = false);
		Task<string> GetAsync(string requestUri);

		Task<string> DownloadFile(string uri, string tempFile, bool ignoreErrorsMessage = false);

		void DisposeHttpClient();

		string SerializeObject<T>(T o);
		
		T DeserializeObject<T>(string json);

		/// <summary>
		/// The typed overload takes an optional insertRow callback that receives an int, a Table,
		/// three arrays and a bool and returns an int; it defaults to null.
		/// </summary>
		Task<T> PostAsync<T>(string requestUri, HttpContent content, Connection conn,
			Func<int, Table, string[], int[], string[], bool, int> insertRow = null,
			bool isSendingFile = false, bool ignoreConnectionError = false);

        int Timeout { get; set; }
	}
}
