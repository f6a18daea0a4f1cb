using System;
using System.Net;

namespace ObnoLin.Models
{
	/// <summary>
	/// The status and body of an answer; a request that failed before any answer counts as an
	/// unavailable service with the error's message as body.
	/// </summary>
	public class HttpResponse
	{
		public HttpResponse(HttpStatusCode statusCode, bool isSuccessStatusCode, string body)
		{
			StatusCode = statusCode;
			IsSuccessStatusCode = isSuccessStatusCode;
			Body = body;
		}

		public HttpStatusCode StatusCode { get; }

		public bool IsSuccessStatusCode { get; }

		public string Body { get; }

		public static HttpResponse FromException(Exception e)
		{
			return new HttpResponse(HttpStatusCode.ServiceUnavailable, false, e.Message);
		}
	}
}
