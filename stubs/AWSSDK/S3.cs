// Stand-in for the AWS SDK for Unity, S3: each bucket is a folder under <persistentDataPath>/aws/s3, each object a file.
using System;
using System.IO;
using System.Security.Cryptography;
using Amazon.CognitoIdentity;
using Amazon.Runtime;
using Amazon.S3.Model;
using Amazon.Util;

namespace Amazon.S3
{
    public class S3CannedACL { }

    public class AmazonS3Exception : AmazonServiceException
    {
        public AmazonS3Exception(string message) : base(message) { }
    }

    public class AmazonS3Client
    {
        public AmazonS3Client(CognitoAWSCredentials credentials, RegionEndpoint region) { }

        private static string ObjectFile(string bucket, string key, bool write)
        {
            string folder = Path.GetFullPath(LocalStore.PathOf("s3", bucket));
            // When writing, a missing bucket folder is simply created, whereas S3 rejects uploads
            // to a bucket that does not exist.
            if (!write && !Directory.Exists(folder))
                throw new AmazonS3Exception("The specified bucket does not exist: " + bucket);
            string file = Path.GetFullPath(Path.Combine(folder, key ?? ""));
            // Keys that resolve outside the bucket folder, such as "../x", and an empty key are
            // refused here, though S3 takes key text as a plain name.
            if (!file.StartsWith(folder + Path.DirectorySeparatorChar))
                throw new AmazonS3Exception("Invalid object key: " + key);
            if (!write && !File.Exists(file))
                throw new AmazonS3Exception("The specified key does not exist: " + key);
            return file;
        }

        public void GetObjectAsync(string bucketName, string key, Action<AmazonServiceResult<GetObjectResponse>> callback)
        {
            GetObjectAsync(new GetObjectRequest { BucketName = bucketName, Key = key }, callback);
        }

        public void GetObjectAsync(GetObjectRequest request, Action<AmazonServiceResult<GetObjectResponse>> callback)
        {
            Service.Call(() => new GetObjectResponse { ResponseStream = new MemoryStream(File.ReadAllBytes(ObjectFile(request.BucketName, request.Key, false))) }, callback);
        }

        // The ETag is the quoted MD5 of the object's bytes, as S3 gives for objects uploaded in one part.
        public void GetObjectMetadataAsync(string bucketName, string key, Action<AmazonServiceResult<GetObjectMetadataResponse>> callback)
        {
            Service.Call(() => new GetObjectMetadataResponse
            {
                ETag = "\"" + Convert.ToHexStringLower(MD5.HashData(File.ReadAllBytes(ObjectFile(bucketName, key, false)))) + "\""
            }, callback);
        }

        public void PostObjectAsync(PostObjectRequest request, Action<AmazonServiceResult<PostObjectResponse>> callback)
        {
            Service.Call(() =>
            {
                string file = ObjectFile(request.Bucket, request.Key, true);
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                using (var stream = File.Create(file))
                    request.InputStream.CopyTo(stream);
                return new PostObjectResponse();
            }, callback);
        }
    }
}

namespace Amazon.S3.Model
{
    public class GetObjectRequest
    {
        public string BucketName { get; set; }
        public string Key { get; set; }
    }

    public class GetObjectResponse
    {
        public Stream ResponseStream { get; internal set; }
    }

    public class GetObjectMetadataResponse
    {
        public string ETag { get; internal set; }
    }

    public class PostObjectRequest
    {
        public string Bucket { get; set; }
        public string Key { get; set; }
        public Stream InputStream { get; set; }
    }

    public class PostObjectResponse { }
}
