// Stand-in for the AWS SDK for Unity, DynamoDB: each table is a JSON file under <persistentDataPath>/aws/dynamodb with its key schema, indexes and items.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Amazon.CognitoIdentity;
using Amazon.DynamoDBv2.DocumentModel;
using Amazon.DynamoDBv2.Model;
using Amazon.Runtime;
using Amazon.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Amazon.DynamoDBv2
{
    public interface IAmazonDynamoDB
    {
        void GetItemAsync(string tableName, Dictionary<string, AttributeValue> key, Action<AmazonServiceResult<GetItemResponse>> callback);
        void PutItemAsync(PutItemRequest request, Action<AmazonServiceResult<PutItemResponse>> callback);
        void QueryAsync(QueryRequest request, Action<AmazonServiceResult<QueryResponse>> callback);
    }

    public class AmazonDynamoDBException : AmazonServiceException
    {
        public AmazonDynamoDBException(string message) : base(message) { }
    }

    public class AmazonDynamoDBResult<T>
    {
        public T Result { get; internal set; }
        public Exception Exception { get; internal set; }
    }

    public class AmazonDynamoDBClient : IAmazonDynamoDB
    {
        /// <summary>
        /// Credentials and region are ignored: each client reads and writes the same local table
        /// files, found by table name alone.
        /// </summary>
        public AmazonDynamoDBClient(CognitoAWSCredentials credentials, RegionEndpoint region) { }

        public void GetItemAsync(string tableName, Dictionary<string, AttributeValue> key, Action<AmazonServiceResult<GetItemResponse>> callback)
        {
            Service.Call(() =>
            {
                var table = TableFile.Load(tableName);
                JObject keyJson = Document.FromAttributeMap(key).m_json;
                if (keyJson.Count != table.KeySchema.Count || table.KeySchema.Any(k => keyJson[k] == null))
                    throw new AmazonDynamoDBException("The provided key element does not match the schema");
                int index = table.Find(keyJson);
                return new GetItemResponse { Item = index < 0 ? new Dictionary<string, AttributeValue>() : new Document { m_json = table.Items[index] }.ToAttributeMap() };
            }, callback);
        }

        public void PutItemAsync(PutItemRequest request, Action<AmazonServiceResult<PutItemResponse>> callback)
        {
            Service.Call(() =>
            {
                // Only the presence of each key attribute is checked; unlike DynamoDB, key value
                // types are not compared with the table's schema.
                TableFile.Load(request.m_tableName).Put(Document.FromAttributeMap(request.m_item).m_json);
                return new PutItemResponse();
            }, callback);
        }

        // Key conditions are equalities joined by AND; the partition key of the table or index must be among them.
        public void QueryAsync(QueryRequest request, Action<AmazonServiceResult<QueryResponse>> callback)
        {
            Service.Call(() =>
            {
                var table = TableFile.Load(request.TableName);
                List<string> schema = table.KeySchema;
                if (request.IndexName != null && !table.Indexes.TryGetValue(request.IndexName, out schema))
                    throw new AmazonDynamoDBException("The table does not have the specified index: " + request.IndexName);
                if (request.Select != null && request.Select != "ALL_ATTRIBUTES" && request.Select != "ALL_PROJECTED_ATTRIBUTES")
                    throw new AmazonDynamoDBException("Select " + request.Select + " is not supported here");
                var conditions = new JObject();
                foreach (string part in Regex.Split(request.KeyConditionExpression ?? "", @"\s+AND\s+", RegexOptions.IgnoreCase))
                {
                    Match m = Regex.Match(part.Trim(), @"^(\w+)\s*=\s*(:\w+)$");
                    if (!m.Success)
                        throw new AmazonDynamoDBException("Invalid KeyConditionExpression: " + request.KeyConditionExpression);
                    if (request.ExpressionAttributeValues == null || !request.ExpressionAttributeValues.TryGetValue(m.Groups[2].Value, out AttributeValue value))
                        throw new AmazonDynamoDBException("An expression attribute value used in expression is not defined; attribute value: " + m.Groups[2].Value);
                    if (!schema.Contains(m.Groups[1].Value))
                        throw new AmazonDynamoDBException("Query key condition not supported");
                    conditions[m.Groups[1].Value] = value.ToJson();
                }
                if (conditions[schema[0]] == null)
                    throw new AmazonDynamoDBException("Query condition missed key schema element: " + schema[0]);
                // All matching items come back in one response, with no paging by size or limit as
                // DynamoDB's Query does. On an index, every attribute is returned whatever the
                // index projects.
                var items = table.Items.Where(i => conditions.Properties().All(c => JToken.DeepEquals(i[c.Name], c.Value))).ToList();
                if (schema.Count > 1)
                {
                    // Sort keys are compared as text, not by type: numeric sort keys 9 and 10 come
                    // out as 10 then 9, whereas DynamoDB orders numbers by value.
                    items = items.OrderBy(i => i[schema[1]]?.ToString(), StringComparer.Ordinal).ToList();
                    if (!request.ScanIndexForward)
                        items.Reverse();
                }
                return new QueryResponse { Items = items.Select(i => new Document { m_json = i }.ToAttributeMap()).ToList(), Count = items.Count };
            }, callback);
        }
    }

    // A table file: {"KeySchema": [partition, sort], "Indexes": {name: [partition, sort]}, "Items": [...]}, items as plain JSON.
    internal class TableFile
    {
        public List<string> KeySchema = new List<string>();
        public Dictionary<string, List<string>> Indexes = new Dictionary<string, List<string>>();
        public List<JObject> Items = new List<JObject>();
        private string m_file;

        internal static TableFile Load(string name)
        {
            string file = LocalStore.PathOf("dynamodb", name + ".json");
            string json;
            if (File.Exists(file))
                json = File.ReadAllText(file);
            else if (!AppBackend.Tables.TryGetValue(name ?? "", out json))
                throw new ResourceNotFoundException("Requested resource not found: Table: " + name + " not found");
            var table = JsonConvert.DeserializeObject<TableFile>(json, LocalStore.Settings);
            table.m_file = file;
            return table;
        }

        internal int Find(JObject key)
        {
            return Items.FindIndex(i => KeySchema.All(k => JToken.DeepEquals(i[k], key[k])));
        }

        internal void Put(JObject item)
        {
            foreach (string k in KeySchema)
            {
                JToken v = item[k];
                if (v == null || v.Type == JTokenType.Null || v.ToString() == "")
                    throw new AmazonDynamoDBException("One or more parameter values were invalid: Missing the key " + k + " in the item");
            }
            int index = Find(item);
            if (index >= 0)
                Items[index] = item;
            else
                Items.Add(item);
            LocalStore.Write(m_file, this);
        }
    }
}

namespace Amazon.DynamoDBv2.Model
{
    // Strings are S; other JSON values (numbers, booleans, null, lists, maps) are kept as they are.
    public class AttributeValue
    {
        public string S { get; set; }
        internal JToken m_other;

        /// <summary>
        /// An AttributeValue with nothing set becomes a JSON null here, whereas DynamoDB rejects an
        /// empty attribute value as invalid.
        /// </summary>
        internal JToken ToJson() { return S != null ? new JValue(S) : m_other ?? JValue.CreateNull(); }

        internal static AttributeValue From(JToken token)
        {
            return token.Type == JTokenType.String ? new AttributeValue { S = (string)token } : new AttributeValue { m_other = token };
        }
    }

    public class ResourceNotFoundException : AmazonDynamoDBException
    {
        public ResourceNotFoundException(string message) : base(message) { }
    }

    public class GetItemResponse
    {
        public Dictionary<string, AttributeValue> Item { get; internal set; }
    }

    public class PutItemRequest
    {
        internal readonly string m_tableName;
        internal readonly Dictionary<string, AttributeValue> m_item;

        public PutItemRequest(string tableName, Dictionary<string, AttributeValue> item)
        {
            m_tableName = tableName;
            m_item = item;
        }
    }

    public class PutItemResponse { }

    public class QueryRequest
    {
        public string TableName { get; set; }
        public string IndexName { get; set; }
        public string Select { get; set; }
        public bool ScanIndexForward { get; set; } = true;
        public string KeyConditionExpression { get; set; }
        public Dictionary<string, AttributeValue> ExpressionAttributeValues { get; set; }
    }

    public class QueryResponse
    {
        public List<Dictionary<string, AttributeValue>> Items { get; internal set; }
        public int Count { get; internal set; }
    }
}

namespace Amazon.DynamoDBv2.DocumentModel
{
    public class Primitive
    {
        internal readonly string m_value;

        public Primitive(string value) { m_value = value; }
    }

    public class Document
    {
        internal JObject m_json = new JObject();

        public static Document FromJson(string json)
        {
            return new Document { m_json = JsonConvert.DeserializeObject<JObject>(json, LocalStore.Settings) };
        }

        public static Document FromAttributeMap(Dictionary<string, AttributeValue> data)
        {
            var document = new Document();
            foreach (var pair in data)
                document.m_json[pair.Key] = pair.Value.ToJson();
            return document;
        }

        public string ToJson() { return m_json.ToString(Formatting.None); }

        public Dictionary<string, AttributeValue> ToAttributeMap()
        {
            return m_json.Properties().ToDictionary(p => p.Name, p => AttributeValue.From(p.Value));
        }

        public void Add(string key, Primitive value) { m_json[key] = value.m_value; }
    }

    public class Table
    {
        private string m_name;

        private static Action<AmazonServiceResult<T>> Wrap<T>(Action<AmazonDynamoDBResult<T>> callback)
        {
            if (callback == null)
                return null;
            return r => callback(new AmazonDynamoDBResult<T> { Result = r.Response, Exception = r.Exception });
        }

        public static void LoadTableAsync(IAmazonDynamoDB client, string tableName, Action<AmazonDynamoDBResult<Table>> callback)
        {
            // The client argument is ignored; the table is looked up by name among the local files
            // and the app's defined tables.
            Service.Call(() => { TableFile.Load(tableName); return new Table { m_name = tableName }; }, Wrap(callback));
        }

        public void PutItemAsync(Document document, Action<AmazonDynamoDBResult<Document>> callback)
        {
            Service.Call(() => { TableFile.Load(m_name).Put(document.m_json); return (Document)null; }, Wrap(callback));
        }
    }
}
