/*
 * Posts form fields through WWW as soon as it is constructed and starts a stopwatch. Update must
 * then be polled until IsDone. At most one callback fires, and Cancel ends the request with none.
 */
using UnityEngine;
using System.Diagnostics;
using System.Collections.Generic;
using System.Text;
using SimpleJSON;
using System;

namespace Butcher.Core
{
	
	/// <summary>
	/// One POST of form fields, polled by Update. The first state found ends the request:
	/// completion without error, then error, then timeout.
	/// </summary>
	public class JSONRequest
	{
		private WWW processingRequest;
		private bool isDone = false;
		private Stopwatch stopwatch;

		public Action<string> onError;
		/// <summary>
		/// Timeout in milliseconds, counted from construction rather than from the first Update.
		/// </summary>
		public int timeout = 5000;

		public Action<JSONNode> onCompleted;

		public JSONRequest(string url, Dictionary<string, string> data)
		{
			WWWForm form = new WWWForm();
			foreach (KeyValuePair<string, string> var in data)
			{
				form.AddField(var.Key, var.Value, Encoding.UTF8);
			}

			processingRequest = new WWW(url, form.data);

			stopwatch = new Stopwatch();
			stopwatch.Start();
		}

		public bool IsDone
		{
			get { return isDone; }
		}

		public void Cancel()
		{
			// Ends the request without calling either callback.
			processingRequest.Dispose ();
			isDone = true;
		}

		public void Update()
		{
			if (isDone)
			{
				return;
			}

			if (processingRequest == null)
			{
				isDone = true;
				return;
			}

			if (processingRequest.isDone && processingRequest.error == null)
			{
				// On success the response text is parsed with SimpleJSON before it is handed to
				// onCompleted.
				if (onCompleted != null)
					onCompleted(JSON.Parse(processingRequest.text));

				isDone = true;
				return;
			}

			if (processingRequest.error != null)
			{
				if (onError != null)
					onError(processingRequest.error);

				isDone = true;
				return;
			}

			// The timeout is checked last, so a response that finished past the deadline still
			// counts as a success when it is polled.
			if (stopwatch.ElapsedMilliseconds > timeout)
			{
				if (onError != null)
					onError("Request timeout.");

				isDone = true;
				return;
			}
		}
	}
}
