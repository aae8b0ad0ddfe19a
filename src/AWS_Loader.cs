using System.IO;

using Amazon.S3;

using UnityEngine;

public static class AWS_Loader
{
	public enum Type
	{
		GET,
		POST,
		PUT,
		HEAD
	}

	/// <summary>
	/// Yielded from a coroutine, which resumes only after IsDone is called.
	/// </summary>
	public class RequestYieldInstruction : CustomYieldInstruction
	{
		// Whether the request is done
		private bool m_isDone = false;
	
		// Implement CustomYieldInstruction's keepWaiting to be false if the request is done
		public override bool keepWaiting { get { return !m_isDone; } }

		protected void IsDone() { m_isDone = true; }
	}

	public class S3Request : RequestYieldInstruction
	{
		private Amazon.S3.Model.GetObjectResponse m_response;

		public S3Request(string bucket, string key)
		{
			var request =
				new Amazon.S3.Model.GetObjectRequest
				{
					BucketName = bucket,
					Key = key
				};
	
			AWS_Util.instance.S3Client.GetObjectAsync(request, (result) => {
				// Flag the request as being completed to exit the yield in the caller, also on a
				// failure, which leaves Response null.
				IsDone();

				if (!AWS_Util.HandleException(result.Exception))
				{
					m_response = result.Response;
				}
			});
		}		
	
		/// <summary>
		/// Null until the request has completed, and after a failed one.
		/// </summary>
		public Amazon.S3.Model.GetObjectResponse Response { get { return m_response; } }
	}

	public class S3PostRequest : RequestYieldInstruction
	{
		private Amazon.S3.Model.PostObjectResponse m_response;

		public S3PostRequest(string bucket, string key, byte[] data)
		{
			// The upload body is read from a stream wrapped around the given bytes.
			var request =
				new Amazon.S3.Model.PostObjectRequest
				{
					Bucket = bucket,
					Key = key,
					InputStream = new MemoryStream(data)
				};
	
			AWS_Util.instance.S3Client.PostObjectAsync(request, (result) => {
				// Flag the request as being completed to exit the yield in the caller, also on a
				// failure, which leaves Response null.
				IsDone();

				if (!AWS_Util.HandleException(result.Exception))
				{
					m_response = result.Response;
				}
			});
		}		
	
		public Amazon.S3.Model.PostObjectResponse Response { get { return m_response; } }
	}
}
