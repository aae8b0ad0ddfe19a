/*
 * Manages user-created hotspots through the AWS_Util singleton. The user's own copies live as JSON
 * records in a Cognito Sync dataset, shared copies in a DynamoDB table, and photos as objects in
 * an S3 bucket. Sharing puts a hotspot into DynamoDB, and ShareHotspot(string) first reads it from
 * the Cognito dataset by id. AddImagesToHotspot names the photos from the hotspot id and writes
 * those names into the hotspot before any upload. DynamoDB and S3 operations report through
 * callbacks, while the Cognito reads return their results directly.
 */
using System;
using System.Collections.Generic;
using Amazon.CognitoSync.SyncManager;
using Amazon.DynamoDBv2.DocumentModel;
using Amazon.DynamoDBv2.Model;
using UnityEngine;
using AttributeValue = Amazon.DynamoDBv2.Model.AttributeValue;

public class UserHotspots_Util {

    public const string PHOTO_BUCKET = "zenrilia-photos";
    public const string USER_HOTSPOTS_TABLE = "Hotspots";
    public const string USER_HOTSPOTS_ID = "hotspotId";
    public const string DATASET_USER_HOTSPOTS = "User_Hotspots";
    public const string REEFID_INDEX = "reefId-index-gsi";

    /// <summary>
    /// Resolves the singleton on every access, so each method here needs AWS_Util to exist when
    /// called.
    /// </summary>
    private static AWS_Util AWS
    {
        get { return SingletonBehaviour<AWS_Util>.instance; }
    }
    
    public static void ShareHotspot(UserHotspot hotspot)
    {
        // Put data in dynamodb
        PutHotspotOnDynamoDb(hotspot);
    }

    /// <summary>
    /// Takes the copy held in the Cognito Sync dataset under this id and shares it to DynamoDB.
    /// </summary>
    public static void ShareHotspot(string hotspotId)
    {
        var hotspot = GetOwnHotspot(hotspotId);
        ShareHotspot(hotspot);
    }

    public static void AddOwnHotspot(UserHotspot hotspotData)
    {
        string json = JsonUtility.ToJson(hotspotData);
        // The record key is the hotspot id, and the success callback only logs.
        AWS.PutItemOnCognitoSync(DATASET_USER_HOTSPOTS, hotspotData.hotspotId, json, delegate(object sender, SyncSuccessEventArgs args)
        {
            Debug.Log("Sync Success, Updated Records: " + args.UpdatedRecords.Count);
        });
    }

    public static UserHotspot GetOwnHotspot(string hotspotId)
    {
        return AWS.GetItemFromCognitoSync<UserHotspot>(DATASET_USER_HOTSPOTS, hotspotId);
    }

    public static List<UserHotspot> ListOwnHotspots()
    {
        // Keeps only records whose userId equals the current Cognito identity.
        return ListCognitoSyncHotspots(hotspot => hotspot.userId == AWS.IdentityId);
    }

    public static List<UserHotspot> ListCognitoSyncHotspots(Predicate<UserHotspot> match)
    {
        var cognitoRecords = AWS.ListItemsOnCognitoSync<UserHotspot>(DATASET_USER_HOTSPOTS);
        // Each record is unwrapped to its data before filtering, so the predicate sees UserHotspot
        // objects.
        return cognitoRecords.ConvertAll(record => record.data).FindAll(match);
    }

    public static void GetHotspotFromDynamoDb(string hotspotId, Action<UserHotspot> dataCallback)
    {
        var owner = AWS.IdentityId;
        // The key pairs the hotspot id with the current identity as userId, so only a hotspot
        // stored under the signed-in user is fetched.
        var keyValues = new Dictionary<string, AttributeValue>
        {
            { USER_HOTSPOTS_ID, new AttributeValue() { S = hotspotId }},
            { "userId", new AttributeValue() { S = owner }}
        };

        AWS.GetItemFromDynamoDb(USER_HOTSPOTS_TABLE, keyValues, dataCallback);
    }
    
    public static void LoadAllPhotosFromS3(UserHotspot hotspot, Action successCallback)
    {
        var photos = new List<Texture2D>();
        // The callback fires once every photo has arrived (a null texture counts as arrived), or
        // at once for an empty photo list. Textures are stored in arrival order, not in the order
        // of the photo ids.
        var count = hotspot.photos.Length;
        if (count == 0 && successCallback != null)
            successCallback();

        // All downloads start at once. With three photo ids, m_photoTextures grows to 1, 2, then 3
        // entries, and the callback runs when the third arrives.
        for (int i = 0; i < hotspot.photos.Length; i++)
        {
            GetHotspotImageFromS3(hotspot.photos[i], delegate (Texture2D photo)
            {
                photos.Add(photo);
                hotspot.m_photoTextures = photos.ToArray();

                if (photos.Count == count && successCallback != null)
                    successCallback();
            });
        }
    }

    private static void PutHotspotOnDynamoDb(UserHotspot hotspotData)
    {
        AWS.PutItemOnDynamoDb(USER_HOTSPOTS_TABLE, hotspotData, response =>
        {
            Debug.Log("Inserted Hotspot: " + hotspotData.hotspotId + ", reefId: " + hotspotData.reefId);
        });
    }

    public static void ListHotspotsOnDynamoDb(string reefId, Action<UserHotspot[]> callback, bool usersOwn = true)
    {
        // Queries the reefId secondary index, returning every hotspot for the reef regardless of
        // owner, in ascending sort order.
        var request = new QueryRequest
        {
            TableName = USER_HOTSPOTS_TABLE,
            IndexName = REEFID_INDEX,
            Select = "ALL_ATTRIBUTES",
            ScanIndexForward = true,
            KeyConditionExpression = "reefId = :reefId",
            ExpressionAttributeValues = new Dictionary<string, AttributeValue>
            {
                { ":reefId", new AttributeValue() { S = reefId } }
            }
        };

        AWS.DynamoClient.QueryAsync(request, response =>
        {
            // The callback runs only when HandleException returns false for the response's
            // exception; otherwise nothing is reported.
            if (!AWS_Util.HandleException(response.Exception))
            {
                var hotspots = new UserHotspot[response.Response.Items.Count];
                var items = response.Response.Items;
                Debug.Log("Received list of Hotspots (" + hotspots.Length + ")");

                for(int i = 0; i < response.Response.Count; i++)
                {
                    // Each attribute map becomes a DynamoDB Document and then JSON, so JsonUtility
                    // fills UserHotspot fields by attribute name.
                    var document = Document.FromAttributeMap(items[i]);
                    hotspots[i] = JsonUtility.FromJson<UserHotspot>(document.ToJson());
                }

                // With usersOwn, the default, the list is narrowed to the current identity's
                // hotspots; pass false to receive everyone's.
                if (usersOwn)
                    hotspots = Array.FindAll(hotspots, hotspot => hotspot.userId == AWS.IdentityId);

                if (callback != null)
                    callback(hotspots);
            }
        });
    }

    public static void GetHotspotImageFromS3(string photoId, Action<Texture2D> successCallback)
    {
        AWS.GetImageFromS3(PHOTO_BUCKET, photoId, delegate(Texture2D photo)
        {
            if (successCallback != null)
            {
                successCallback(photo);
            }
        });
    }

    /// <summary>
    /// Uploads every file to the photo bucket, counting the per-file callbacks from AWS_Util.
    /// </summary>
    public static void UploadImagesToS3(FileObject[] images, Action callback = null)
    {
        var total = images.Length;
        var counter = 0;

        AWS.UploadOnS3(PHOTO_BUCKET, images, delegate(FileObject fileObject)
        {
            // The callback fires when the count reaches the array length. For an empty array the
            // count starts above zero, so it never fires.
            if (++counter == total && callback != null) callback();
        });
    }

    public static FileObject[] AddImagesToHotspot(UserHotspot hotspot, List<byte[]> imageData, string fileFormat = ".jpg",
                                                bool saveLocally = true, bool uploadToS3 = false)
    {
        var files = new FileObject[imageData.Count];
        var photos = new List<string>();
        
        for (var i = 0; i < imageData.Count; i++)
        {
            // Ids are the hotspot id, a dash, the index padded to two digits and the format.
            // Hotspot "h7" at index 3 gives "h7-03.jpg"; index 100 gives "h7-100.jpg".
            var photoId = hotspot.hotspotId + "-" + i.ToString().PadLeft(2,'0') + fileFormat;

            // The photo id doubles as the S3 object key, which is how GetHotspotImageFromS3 later
            // finds the image.
            files[i] = new FileObject {m_key = photoId, m_data = imageData[i]};

            // add image id to photo list
            photos.Add(photoId);

            Debug.Log("photoId: " + photoId + ", photos: " + imageData.Count);
        }

        // set all image ids in hotspot
        hotspot.photos = photos.ToArray();
        
        // The upload runs without a completion callback, and the returned files are built whether
        // or not it runs.
        if (uploadToS3)
        {
            UploadImagesToS3(files);
        }

        return files;
    }

    /// <summary>
    /// Describes requested edits to a hotspot. Each image change pairs a ChangeAction with image
    /// bytes.
    /// </summary>
    public enum ChangeAction { None, Add, Replace, Delete }
    public class HotspotChangeRequest
    {
        public UserHotspot hotspotData;
        public List<ImageChangeRequest> imageChanges;

        public class ImageChangeRequest
        {
            public ChangeAction m_action;
            public byte[] m_imageData;
        }
    }
}
