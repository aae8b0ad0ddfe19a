// Stand-in for the AWS SDK for Unity, Cognito: identity ids kept in a local file, Cognito Sync datasets as JSON files (device copy and cloud copy).
using System;
using System.Collections.Generic;
using System.Linq;
using Amazon.Runtime;
using Amazon.Util;
using UnityEngine;

namespace Amazon.CognitoIdentity
{
    public class CognitoAWSCredentials
    {
        private readonly string m_poolId;
        private readonly RegionEndpoint m_region;

        public CognitoAWSCredentials(string identityPoolId, RegionEndpoint region)
        {
            m_poolId = identityPoolId;
            m_region = region;
        }

        public class IdentityChangedArgs : EventArgs
        {
            public string OldIdentityId { get; internal set; }
            public string NewIdentityId { get; internal set; }
        }

        public event EventHandler<IdentityChangedArgs> IdentityChangedEvent;

        private static string IdentitiesFile { get { return LocalStore.PathOf("cognito-identity", "identities.json"); } }

        public string GetCachedIdentityId()
        {
            LocalStore.Read<Dictionary<string, string>>(IdentitiesFile).TryGetValue(m_poolId, out string id);
            return id;
        }

        // The pool gives this device one identity, made on first use and kept afterwards.
        public void GetIdentityIdAsync(Action<AmazonServiceResult<string>> callback)
        {
            Service.Call(() =>
            {
                var ids = LocalStore.Read<Dictionary<string, string>>(IdentitiesFile);
                if (ids.TryGetValue(m_poolId, out string id))
                    return id;
                ids[m_poolId] = id = m_region.SystemName + ":" + Guid.NewGuid();
                LocalStore.Write(IdentitiesFile, ids);
                IdentityChangedEvent?.Invoke(this, new IdentityChangedArgs { NewIdentityId = id });
                return id;
            }, callback);
        }
    }
}

namespace Amazon.CognitoIdentity.Model
{
    public class NotAuthorizedException : AmazonServiceException
    {
        public NotAuthorizedException(string message) : base(message) { }
    }
}

namespace Amazon.CognitoSync
{
    public class AmazonCognitoSyncConfig
    {
        public RegionEndpoint RegionEndpoint { get; set; }
    }
}

namespace Amazon.CognitoSync.SyncManager
{
    public class CognitoSyncManager
    {
        private readonly CognitoIdentity.CognitoAWSCredentials m_credentials;

        /// <summary>
        /// The config argument is ignored here, so no region or setting reaches the datasets; the
        /// SDK's manager uses it to build its Cognito Sync client.
        /// </summary>
        public CognitoSyncManager(CognitoIdentity.CognitoAWSCredentials credentials, AmazonCognitoSyncConfig config)
        {
            m_credentials = credentials;
        }

        public Dataset OpenOrCreateDataset(string datasetName)
        {
            return new Dataset(datasetName, m_credentials.GetCachedIdentityId() ?? "unknown");
        }
    }

    public class Record
    {
        public string Key { get; internal set; }
        public string Value { get; internal set; }
    }

    public class SyncSuccessEventArgs : EventArgs
    {
        // The records that the synchronization brought from the cloud into this device's copy.
        public List<Record> UpdatedRecords { get; internal set; }
    }

    public class Dataset
    {
        internal class State
        {
            public string Value;
            public long SyncCount;
            public bool Dirty;
        }

        private readonly string m_localFile;
        private readonly string m_cloudFile;

        public event EventHandler<SyncSuccessEventArgs> OnSyncSuccess;

        internal Dataset(string name, string identityId)
        {
            m_localFile = LocalStore.PathOf("cognito-sync", "local", identityId, name + ".json");
            m_cloudFile = LocalStore.PathOf("cognito-sync", "cloud", identityId, name + ".json");
        }

        private static Dictionary<string, State> Load(string file) { return LocalStore.Read<Dictionary<string, State>>(file); }

        public void Put(string key, string value)
        {
            var records = Load(m_localFile);
            if (!records.TryGetValue(key, out State state))
                records[key] = state = new State();
            state.Value = value;
            state.Dirty = true;
            LocalStore.Write(m_localFile, records);
        }

        public string Get(string key)
        {
            return Load(m_localFile).TryGetValue(key, out State state) ? state.Value : null;
        }

        public IList<Record> Records
        {
            get { return Load(m_localFile).Where(r => r.Value.Value != null).Select(r => new Record { Key = r.Key, Value = r.Value.Value }).ToList(); }
        }

        // Pulls newer cloud records into the device copy, pushes the device's changed records to the cloud.
        public void SynchronizeAsync(object state)
        {
            // The merge runs at once on the calling thread, and only OnSyncSuccess is raised, in
            // the next frame. A record changed on both sides is pushed with the device's value,
            // where the Cognito Sync manager would raise a conflict. The state argument goes
            // unused.
            var local = Load(m_localFile);
            var cloud = Load(m_cloudFile);
            var updated = new List<Record>();
            foreach (var c in cloud)
            {
                if (!local.TryGetValue(c.Key, out State l) || (!l.Dirty && l.SyncCount < c.Value.SyncCount))
                {
                    local[c.Key] = new State { Value = c.Value.Value, SyncCount = c.Value.SyncCount };
                    updated.Add(new Record { Key = c.Key, Value = c.Value.Value });
                }
            }
            foreach (var l in local.Where(l => l.Value.Dirty))
            {
                l.Value.SyncCount = cloud.TryGetValue(l.Key, out State c) ? c.SyncCount + 1 : 1;
                l.Value.Dirty = false;
                cloud[l.Key] = new State { Value = l.Value.Value, SyncCount = l.Value.SyncCount };
            }
            LocalStore.Write(m_cloudFile, cloud);
            LocalStore.Write(m_localFile, local);
            Engine.Post(() => OnSyncSuccess?.Invoke(this, new SyncSuccessEventArgs { UpdatedRecords = updated }));
        }
    }
}
