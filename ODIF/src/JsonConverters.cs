using System;
using System.Collections;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using ODIF.Extensions;

namespace ODIF
{
    /// <summary>
    /// Populates an existing list item by item: a saved item goes into the existing item whose
    /// [JsonMergeKey] member has the same value; saved items with no match are added.
    /// </summary>
    public class KeyedIListMergeConverter : JsonConverter
    {
        private readonly IContractResolver _contractResolver;

        public KeyedIListMergeConverter(IContractResolver contractResolver)
        {
            _contractResolver = contractResolver;
        }

        public override bool CanWrite { get { return false; } }

        public override bool CanConvert(Type objectType)
        {
            return mergeKey(objectType) != null;
        }

        private JsonProperty mergeKey(Type listType)
        {
            Type itemType = listType.GetIListItemTypes().FirstOrDefault();
            if (itemType == null)
                return null;
            return (_contractResolver.ResolveContract(itemType) as JsonObjectContract)?.Properties
                .FirstOrDefault(p => p.AttributeProvider.GetAttributes(typeof(JsonMergeKeyAttribute), true).Count > 0);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return existingValue;
            IList list = (IList)(existingValue ?? _contractResolver.ResolveContract(objectType).DefaultCreator());
            JsonProperty key = mergeKey(objectType);
            Type itemType = objectType.GetIListItemTypes().First();
            foreach (JToken item in JArray.Load(reader))
            {
                object keyValue = (item as JObject)?[key.PropertyName]?.ToObject(key.PropertyType, serializer);
                object match = keyValue == null ? null : list.Cast<object>().FirstOrDefault(i => Equals(key.ValueProvider.GetValue(i), keyValue));
                if (match != null)
                    serializer.Populate(item.CreateReader(), match);
                else
                    list.Add(item.ToObject(itemType, serializer));
            }
            return list;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Channels are written as their referenceHandle (hash path) and read back through
    /// Global.Hashes; a path whose device is not there yet becomes a DormantDeviceChannel.
    /// </summary>
    public class ODIFReferenceResolver : IReferenceResolver
    {
        public object ResolveReference(object context, string reference)
        {
            return Global.Hashes.GetOrNull(reference) ?? new DormantDeviceChannel(reference);
        }

        public string GetReference(object context, object value)
        {
            return (value as IReferenceable)?.referenceHandle;
        }

        public bool IsReferenced(object context, object value)
        {
            return value is IReferenceable;
        }

        public void AddReference(object context, string reference, object value)
        {
        }
    }

    /// <summary>
    /// Writes a plugin container as its plugin class's full name and reads it back to the loaded
    /// container that GlobalStore registered under that name.
    /// </summary>
    public class SelectedPluginConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(PluginContainer).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            return Global.ParentStore.GetOrNull(reader.Value as string);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue((value as PluginContainer).PluginClassType.ToString());
        }
    }
}
