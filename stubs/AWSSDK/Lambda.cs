// Stand-in for the AWS SDK for Unity, Lambda: Invoke runs the app's functions from AppBackend and answers with their JSON reply as the payload stream.
using System;
using System.IO;
using System.Net;
using System.Text;
using Amazon.CognitoIdentity;
using Amazon.Lambda.Model;
using Amazon.Runtime;
using Amazon.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Amazon.Lambda
{
    public enum InvocationType { RequestResponse }

    public interface IAmazonLambda
    {
        void InvokeAsync(InvokeRequest request, Action<AmazonServiceResult<InvokeResponse>> callback);
    }

    public class AmazonLambdaClient : IAmazonLambda
    {
        private readonly RegionEndpoint m_region;

        public AmazonLambdaClient(CognitoAWSCredentials credentials, RegionEndpoint region) { m_region = region; }

        public void InvokeAsync(InvokeRequest request, Action<AmazonServiceResult<InvokeResponse>> callback)
        {
            Service.Call(() =>
            {
                if (request.FunctionName == null || !AppBackend.Functions.TryGetValue(request.FunctionName, out Func<JToken, object> function))
                    throw new ResourceNotFoundException("Function not found: arn:aws:lambda:" + m_region.SystemName + ":000000000000:function:" + request.FunctionName);
                JToken input;
                try { input = JsonConvert.DeserializeObject<JToken>(string.IsNullOrEmpty(request.Payload) ? "{}" : request.Payload, LocalStore.Settings); }
                catch (JsonException) { throw new InvalidRequestContentException("Could not parse request body into json"); }
                // An exception from the function reaches the callback as result.Exception, whereas
                // Lambda answers 200 with a FunctionError and the error as payload. InvocationType
                // is ignored.
                byte[] reply = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(function(input)));
                return new InvokeResponse { HttpStatusCode = HttpStatusCode.OK, Payload = new MemoryStream(reply) };
            }, callback);
        }
    }
}

namespace Amazon.Lambda.Model
{
    public class InvokeRequest
    {
        public string FunctionName { get; set; }
        public string Payload { get; set; }
        public InvocationType InvocationType { get; set; }
    }

    public class InvokeResponse
    {
        public HttpStatusCode HttpStatusCode { get; internal set; }
        public MemoryStream Payload { get; internal set; }
    }

    public class ResourceNotFoundException : AmazonServiceException
    {
        public ResourceNotFoundException(string message) : base(message) { }
    }

    public class InvalidRequestContentException : AmazonServiceException
    {
        public InvalidRequestContentException(string message) : base(message) { }
    }
}
