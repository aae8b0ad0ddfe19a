/*
 * Wraps AWS access for a Unity scene in one component: it resolves a Cognito identity, then lazily
 * builds Cognito Sync, S3, DynamoDB and Lambda clients that share the same credentials, each
 * pointed at its own configurable region. Start must run first, because it creates the credentials
 * that every client captures when first built and begins the identity lookup. The S3, DynamoDB and
 * Lambda calls are asynchronous and report through callbacks. HandleException is the common gate
 * that logs a failure and keeps the success callback from running. Stored objects pass through
 * JsonUtility JSON on the way in or out.
 */
using System.Collections.Generic;
using Amazon;
using Amazon.CognitoIdentity;
using Amazon.CognitoSync;
using Amazon.DynamoDBv2;
using Amazon.DynamoDBv2.DocumentModel;
using Amazon.DynamoDBv2.Model;
using Amazon.Lambda;
using Amazon.Lambda.Model;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class AWS_Util : MonoBehaviour
{
    public static AWS_Util instance
    {
        get
        {
            return SingletonBehaviour_DontDestroy<AWS_Util>.instance;
        }
    }

    public enum AwsRegion { NVirginia, California, Oregon, Frankfurt, Ireland, Mumbai, Seoul, Singapore, Sydney, Tokyo, SaoPaolo };
    
    //Secured Resources
    private CognitoAWSCredentials m_credentials;

    public CognitoAWSCredentials Credentials
    {
        get { return m_credentials; }
    }

    //const strings    
    public const string USER_ID_KEY = "userId";

    private const string COGNITO_POOL_ID = "YOUR_COGNITO_IDENTITY_POOL_ID";

    //Resources and service regions
    public AwsRegion m_cognitoRegion = AwsRegion.NVirginia;
    /// <summary>
    /// Each region field is read only when the matching client or the credentials are first
    /// created, so changing it afterwards does not move an already built client.
    /// </summary>
    public AwsRegion m_s3Region = AwsRegion.NVirginia;
    public AwsRegion m_dynamoRegion = AwsRegion.NVirginia;
    public AwsRegion m_lambdaRegion = AwsRegion.NVirginia;

    //Cognito Pub-Sub Data Sync
    private Amazon.CognitoSync.SyncManager.CognitoSyncManager m_cognitoSyncManager;
   
    //S3 Resource Storage
    private AmazonS3Client m_s3client;

    //Cloud User Data
    private IAmazonDynamoDB m_dbclient;

    /// <summary>
    /// Backing field for IdentityId, filled from the credentials' cached identity on first read,
    /// from UpdateLogin's result, or from IdentityChanged.
    /// </summary>
    private string m_identityId;

    private Table m_reefsTable;
    
    //Lambda Functions
    private IAmazonLambda m_lambdaClient;

    //lambda function names
    private const string USERLOGIN_LAMBDA = "User-Login-Callback";

    /// <summary>
    /// Maps the enum to an SDK endpoint through its system name, e.g. Oregon → "us-west-2" → the
    /// us-west-2 endpoint.
    /// </summary>
    public static RegionEndpoint GetRegion(AwsRegion region)
    {
        string regionIdentifier = GetRegionIdentifier(region);
        return RegionEndpoint.GetBySystemName(regionIdentifier);
    }

    public static string GetRegionIdentifier(AwsRegion region)
    {
        string regionIdentifier = null;
        // Each enum member has a case; a value outside the enum leaves the identifier null.
        switch (region)
        {
            case AwsRegion.NVirginia:
                regionIdentifier = "us-east-1";
                break;
            case AwsRegion.California:
                regionIdentifier = "us-west-1";
                break;
            case AwsRegion.Oregon:
                regionIdentifier = "us-west-2";
                break;
            case AwsRegion.Ireland:
                regionIdentifier = "eu-west-1";
                break;
            case AwsRegion.Frankfurt:
                regionIdentifier = "eu-central-1";
                break;
            case AwsRegion.Mumbai:
                regionIdentifier = "ap-south-1";
                break;
            case AwsRegion.Seoul:
                regionIdentifier = "ap-northeast-2";
                break;
            case AwsRegion.Singapore:
                regionIdentifier = "ap-southeast-1";
                break;
            case AwsRegion.Sydney:
                regionIdentifier = "ap-southeast-2";
                break;
            case AwsRegion.Tokyo:
                regionIdentifier = "ap-northeast-1";
                break;
            case AwsRegion.SaoPaolo:
                regionIdentifier = "sa-east-1";
                break;
        }

        return regionIdentifier;
    }

    private void InitCredentials()
    {
        // Binds the credentials to the identity pool and the Cognito region; all four clients
        // built later capture this object.
        m_credentials = new CognitoAWSCredentials(COGNITO_POOL_ID, GetRegion(m_cognitoRegion));

        // Removing the handler before adding it keeps IdentityChanged subscribed at most once.
        m_credentials.IdentityChangedEvent -= IdentityChanged;
        m_credentials.IdentityChangedEvent += IdentityChanged;
    }

    void Awake()
    {
        // Registration goes through the shared singleton helper; when it reports failure the
        // method returns early.
        if (!SingletonBehaviour_DontDestroy<AWS_Util>.init(this))
        {
            return;
        }
    }

    private void Start()
    {
        // If a second copy is in the scene, that copy destroys its own GameObject and stops here,
        // so only one instance sets up the SDK and credentials.
        if (FindObjectsOfType<AWS_Util>().Length > 1)
        {
            Destroy(this.gameObject);
            return;
        }

        // The SDK's Unity initializer is attached and HTTP traffic is switched to UnityWebRequest
        // before any client is created.
        Amazon.UnityInitializer.AttachToGameObject(this.gameObject);

        Amazon.AWSConfigs.HttpClient = Amazon.AWSConfigs.HttpClientOption.UnityWebRequest;

        // Credentials must exist before UpdateLogin, which reads m_credentials immediately.
        InitCredentials();
        UpdateLogin();
    }

    /// <summary>
    /// Asks Cognito for the identity id asynchronously, stores it in IdentityId and hands it to the
    /// optional callback.
    /// </summary>
    public void UpdateLogin(System.Action<string> callback = null)
    {
        m_credentials.GetIdentityIdAsync((result) =>
        {
            // An error is only logged; the assignment and callback below still run with whatever
            // result.Response holds.
            if (result.Exception != null)
            {
                Debug.LogError(result.Exception);
            }

            IdentityId = result.Response;
            Debug.Log("Identity: " + IdentityId);

            if (callback != null)
            {
                callback(IdentityId);
            }
        });
    }

    /// <summary>
    /// Raised by the credentials when the Cognito identity switches; keeps the cached IdentityId in
    /// step with it.
    /// </summary>
    private void IdentityChanged(object sender, CognitoAWSCredentials.IdentityChangedArgs e)
    {
        IdentityId = e.NewIdentityId;
        Debug.Log("Identity Changed: " + e.OldIdentityId + " --> " + e.NewIdentityId);
    }

    public Amazon.CognitoSync.SyncManager.CognitoSyncManager CognitoSync
    {
        // Created on first use with the shared credentials and the Cognito region.
        get
        {
            if (m_cognitoSyncManager == null)
            {
                m_cognitoSyncManager = new Amazon.CognitoSync.SyncManager.CognitoSyncManager
                    (Credentials,
                    new AmazonCognitoSyncConfig { RegionEndpoint = GetRegion(m_cognitoRegion) });
            }
            return m_cognitoSyncManager;
        }
    }

    public Amazon.CognitoSync.SyncManager.Dataset GetCognitoSyncDataset(string datasetName)
    {
        return CognitoSync.OpenOrCreateDataset(datasetName);
    }

    /// <summary>
    /// Writes one key/value into the named dataset and starts a synchronize to push the change. The
    /// optional handler is added to OnSyncSuccess before the sync starts, so it can observe this
    /// sync.
    /// </summary>
    public void PutItemOnCognitoSync(string datasetName, string key, string value, System.EventHandler<Amazon.CognitoSync.SyncManager.SyncSuccessEventArgs> successCallback = null)
    {
        Amazon.CognitoSync.SyncManager.Dataset dataset = GetCognitoSyncDataset(datasetName);
        
        if (successCallback != null)
        {
            dataset.OnSyncSuccess += successCallback;
        }

        dataset.Put(key,value);
        dataset.SynchronizeAsync(null);
    }

    public class CognitoSyncRecord<T> where T : class
    {
        public string key;
        public T data;
    }

    /// <summary>
    /// Reads the dataset's records as they are held locally, without synchronizing, and parses each
    /// value as JSON into T alongside its key.
    /// </summary>
    public List<CognitoSyncRecord<T>> ListItemsOnCognitoSync<T>(string datasetName) where T : class
    {
        Amazon.CognitoSync.SyncManager.Dataset dataset = CognitoSync.OpenOrCreateDataset(datasetName);

        var dataItems = new List<CognitoSyncRecord<T>>();

        foreach(var record in dataset.Records)
        {
            dataItems.Add(
                new CognitoSyncRecord<T>
                {
                    key = record.Key,
                    data = JsonUtility.FromJson<T>(record.Value)
                });
        }

       return dataItems;
    }

    /// <summary>
    /// Returns null when the dataset has no value for key; otherwise returns the value parsed from
    /// JSON into T.
    /// </summary>
    public T GetItemFromCognitoSync<T>(string datasetName,string key) where T : class
    {
        Amazon.CognitoSync.SyncManager.Dataset dataset = GetCognitoSyncDataset(datasetName);
        string item = dataset.Get(key);

        if (item != null)
        {
            return JsonUtility.FromJson<T>(item);
        }
        else
        {
            return null;
        }
    }


    //S3 bucket management
    public AmazonS3Client S3Client
    {
        // Built lazily with the shared credentials and the S3 region.
        get
        {
            if (m_s3client == null)
            {
                m_s3client = new AmazonS3Client(m_credentials, GetRegion(m_s3Region));
            }
            return m_s3client;
        }
    }

    /// <summary>
    /// The callback runs only when the request succeeds; a failure is logged through
    /// HandleException and the callback is skipped.
    /// </summary>
    public void GetFileMetadataFromS3(string bucket, string filename, System.Action<GetObjectMetadataResponse> callback)
    {
        S3Client.GetObjectMetadataAsync(bucket, filename, (result) =>
        {
            if (!HandleException(result.Exception))
            {
                if (callback != null)
                {
                    callback(result.Response);
                }
            }
        });
    }

    public void GetFileEtagFromS3(string bucket, string filename, System.Action<string> callback)
    {
        GetFileMetadataFromS3(bucket, filename, (result) =>
        {
            if (callback != null)
            {
                // S3 returns the ETag wrapped in double quotes; trimming turns "\"abc\"" into abc.
                callback(result.ETag.Trim(new char[] { '\"' }));
            }
        });
    }

    public void GetFileFromS3(string bucket, string filename, System.Action<GetObjectResponse> callback)
    {
        S3Client.GetObjectAsync(bucket, filename, (result) =>
        {
            if (!HandleException(result.Exception))
            {
                if (callback != null)
                {
                    callback(result.Response);
                }
            }
        });
    }

    /// <summary>
    /// Chains GetFileFromS3 and LoadS3ResponseAsImage, so the callback gets a Texture2D only after
    /// a successful download.
    /// </summary>
    public void GetImageFromS3(string bucket, string filename, System.Action<Texture2D> callback)
    {
        GetFileFromS3(bucket, filename, (response) =>
        {
            if (callback != null)
            {
                callback(LoadS3ResponseAsImage(response));
            }
        });
    }


    //Upload objects in bulk
    public void UploadOnS3(string bucketName, FileObject[] files, System.Action<FileObject> callback = null, S3CannedACL acl = null)
    {
        // Each file gets its own POST and the requests run independently; the callback fires once
        // per file whose upload and ETag lookup both succeed.
        for (int i = 0; i < files.Length; i++)
        {
            // Declared inside the loop, so each completion lambda captures its own file rather
            // than the last one.
            FileObject file = files[i];
            
            var postObjectRequest = new PostObjectRequest()
            {
                Bucket = bucketName,
                Key = file.m_key,
                InputStream = new MemoryStream(file.m_data)
            };

            S3Client.PostObjectAsync(postObjectRequest, (post_result) =>
            {
                if (!HandleException(post_result.Exception))
                {
                    // After the upload, a metadata request fetches the stored object's ETag, which
                    // is written into the FileObject before the callback receives it.
                    GetFileEtagFromS3(postObjectRequest.Bucket, postObjectRequest.Key, (etag) =>
                    {
                        Debug.Log("File uploaded: " + postObjectRequest.Key + " --- (" + etag + ")");

                        if (callback != null)
                        {
                            file.m_etag = etag;
                            callback(file);
                        }
                    });
                }
            });
        }
    }

    public IAmazonDynamoDB DynamoClient
    {
        get
        {
            // Built lazily with the shared credentials and the DynamoDB region.
            if (m_dbclient == null)
            {
                m_dbclient = new AmazonDynamoDBClient(m_credentials, GetRegion(m_dynamoRegion));
            }
            return m_dbclient;
        }
    }

    public string IdentityId
    {
        get
        {
            // While the field is still null, the id is taken from the credentials' cached
            // identity.
            if (m_identityId == null)
            {
                m_identityId = Credentials.GetCachedIdentityId();
            }

            return m_identityId;
        }
        private set { m_identityId = value; }
    }
    
    /// <summary>
    /// Fetches the item by key and converts it from attribute map to Document to JSON to T, so only
    /// fields JsonUtility can fill from matching JSON names are set.
    /// </summary>
    public void GetItemFromDynamoDb<T>(string tableName, Dictionary<string, AttributeValue> key, System.Action<T> callback) where T : class
    {
        DynamoClient.GetItemAsync(tableName, key, (result) => 
        {
            if(!HandleException(result.Exception))
            {
                var table_document = Document.FromAttributeMap(result.Response.Item);
                T responseData = JsonUtility.FromJson<T>(table_document.ToJson());

                if (callback != null)
                {
                    callback(responseData);
                }
            }
        });
    }

    public void PutItemOnDynamoDb(string table, object data, System.Action<PutItemResponse> callback)
    {
        // The object goes through JsonUtility JSON into a DynamoDB attribute map before the put.
        var attributeMap = ToAttributeMap(data);
        DynamoClient.PutItemAsync(new PutItemRequest(table, attributeMap), (result) =>
        {
            if (!HandleException(result.Exception))
            {
                callback(result.Response);
            }
        });
    }

    /// <summary>
    /// Loads the table description through the DynamoDB client; the callback receives the Table
    /// only on success.
    /// </summary>
    public void LoadTable(string tableName, System.Action<Table> callback)
    {
        Table.LoadTableAsync(DynamoClient, tableName, (loadTableResult) =>
        {
            if (!HandleException(loadTableResult.Exception))
            {
                if (callback != null)
                {
                    callback(loadTableResult.Result);
                }
            }
            else if(loadTableResult.Exception is Amazon.CognitoIdentity.Model.NotAuthorizedException)
            {
                Debug.Log("You forgot to send a log-in token that should have been there (e.g. from Facebook, Google, Amazon)");
            }
        });
    }

    public void InsertUserData(Table table, object data, System.Action<AmazonDynamoDBResult<Document>> callback = null)
    {
        var itemDocument = ToDocument(data);
        // Tags the document with the current IdentityId under USER_ID_KEY, so each item written
        // here records which Cognito identity wrote it.
        itemDocument.Add(USER_ID_KEY, new Primitive(IdentityId));
        
        table.PutItemAsync(itemDocument, (res) =>
        {
            if (!HandleException(res.Exception))
            {
                if (callback != null)
                {
                    callback(res);
                }
            }
        });
    }

    private IAmazonLambda LambdaClient
    {
        get
        {
            // Built lazily with Credentials and the Lambda region.
            if (m_lambdaClient == null)
            {
                m_lambdaClient = new AmazonLambdaClient(Credentials, GetRegion(m_lambdaRegion));
            }
            return m_lambdaClient;
        }
    }

    public class LambdaPayload
    {
        public string eventType;
        public IJSONObject m_payload;

        public override string ToString()
        {
            // JSON is assembled by hand: eventType "login" with a payload whose ToJson is {"a":1}
            // becomes {"eventType":"login", "payload":{"a":1}}.
            return "{\"eventType\":\"" + eventType + "\", \"payload\":" + m_payload.ToJson() + "}";
        }
    }
    
    /// <summary>
    /// Wraps the event type and payload in a LambdaPayload and forwards its text to the string
    /// overload.
    /// </summary>
    public void LambdaInvoke(string functionName, string eventType, IJSONObject payload, System.Action<InvokeResponse,string> callback = null, System.Action<System.Exception> error_callback = null)
    {
        var lambdaPayload = new LambdaPayload
        {
            eventType = eventType,
            m_payload = payload
        };

        string payloadString = lambdaPayload.ToString();

        LambdaInvoke(functionName, payloadString, callback, error_callback);
    }

    /// <summary>
    /// Uses the RequestResponse invocation type, so the response payload holds the function's
    /// result. On success the callback gets the response and the payload text; on failure only
    /// error_callback runs.
    /// </summary>
    public void LambdaInvoke(string functionName, string payload, System.Action<InvokeResponse,string> callback = null, System.Action<System.Exception> error_callback = null)
    {
        Debug.Log("Calling lambda '" + functionName + "' with payload:\n" + payload);

        LambdaClient.InvokeAsync(new InvokeRequest()
        {
            FunctionName = functionName,
            Payload = payload,
            InvocationType = InvocationType.RequestResponse,
        },
        (result) =>
        {
            if (!HandleException(result.Exception))
            {
                StreamReader reader = new StreamReader(result.Response.Payload);
                // Surrounding double quotes are stripped, so a function returning the JSON string
                // "\"ok\"" yields ok.
                string data = reader.ReadToEnd().Trim(new char[] { '\"' });
                reader.Close();
                // The reader and the payload stream are both closed here, so callers must use the
                // data string rather than result.Response.Payload.
                result.Response.Payload.Close();

                if (Debug.isDebugBuild)
                {
                    Debug.Log("Lambda: " + functionName + " invoked\n" + data);
                }

                if (callback != null)
                {
                    callback(result.Response, data);
                }
            }
            else if (error_callback != null)
            {
                error_callback(result.Exception);
            }
        });
    }

    /// <summary>
    /// Both converters go through JsonUtility JSON, so only fields JsonUtility serializes end up in
    /// the DynamoDB item.
    /// </summary>
    private Document ToDocument(object data)
    {
        return Document.FromJson(JsonUtility.ToJson(data));
    }

    private Dictionary<string, AttributeValue> ToAttributeMap(object data)
    {
        return Document.FromJson(JsonUtility.ToJson(data)).ToAttributeMap();
    }

    /// <summary>
    /// Helper function to read the GetObjectResponse stream as Texture2D
    /// </summary>
    private Texture2D LoadS3ResponseAsImage(GetObjectResponse response)
    {
        // A response without a stream yields null. Otherwise the stream is copied into bytes and
        // disposed, then LoadImage decodes the bytes and resizes the 1x1 texture to the image's
        // size.
        if (response.ResponseStream != null)
        {
            byte[] data;
            using (MemoryStream buffer = new MemoryStream())
            {
                response.ResponseStream.CopyTo(buffer);
                data = buffer.ToArray();
            }
            response.ResponseStream.Dispose();
            Texture2D tex = new Texture2D(1, 1);
            tex.LoadImage(data);
            tex.Apply();
            return tex;
        }

        return null;
    }
    
    /// <summary>
    /// Logs a non-null exception and returns true; callers treat true as failure and skip their
    /// success path.
    /// </summary>
    public static bool HandleException(System.Exception e)
    {
        if(e != null)
        {
            Debug.LogException(e);
            return true;
        }

        return false;
    }

}


/// <summary>
/// One upload unit for UploadOnS3: the object key, its bytes, and the ETag filled in after a
/// successful upload.
/// </summary>
public class FileObject
{
    public string m_key;
    public byte[] m_data;
    public string m_etag;
}

/// <summary>
/// Login event fields serialized with JsonUtility in compact form, usable as an IJSONObject payload
/// for LambdaInvoke.
/// </summary>
public class UserLoginEvent : IJSONObject
{
    public string userId;
    public string email;
    public string fb_name;
    public string fb_gender;
    public string fb_locale;

    public string ToJson()
    {
        return JsonUtility.ToJson(this, false);
    }
}
