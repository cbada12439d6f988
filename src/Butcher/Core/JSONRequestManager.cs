/*
 * Holds pending JSONRequests, polls them each Update and drops each one that finishes. Cancel
 * disposes and forgets all of them.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;
using System;

namespace Butcher.Core
{
	
	public class JSONRequestManager
	{
		List<JSONRequest> requests = new List<JSONRequest>();

		public JSONRequestManager()
		{

		}

		public void CreateRequest(string url, Dictionary<string, string> data, Action<JSONNode> onCompleted, Action<string> onError)
		{
			var request = new JSONRequest(url, data);
			// The callbacks are combined with +=, so passing null leaves that outcome without a
			// handler.
			request.onCompleted += onCompleted;
			request.onError += onError;
			requests.Add(request);
		}

		public void Update()
		{
			// The index advances only when nothing was removed, so the element that slides into
			// the freed slot is not skipped.
			for (int i = 0; i < requests.Count; )
			{
				var request = requests[i];
				request.Update();

				if (request.IsDone)
					requests.RemoveAt(i);
				else
					++i;
			}
		}

		public void Cancel()
		{
			for (int i = 0; i < requests.Count; i++)
				requests [i].Cancel ();
			
			requests.Clear ();
		}
	}
}
