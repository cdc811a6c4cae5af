/*
 * Builds, converts and merges mapping connectors. CreateMapping either resolves two channels from
 * paths through Global.Hashes or takes the channels directly, and it rejects button and axis
 * pairings. toSerializable walks a connector tree and swaps each channel for its key in
 * Global.InverseHashes. toBasicMapping reduces a mapping to a one-to-one pair when it has exactly
 * one destination and no nested connectors, and otherwise marks it advanced. SimplifyMappings
 * prunes Global.Mappings and folds entries that share a source channel into the first such entry.
 */
using Microsoft.CSharp.RuntimeBinder;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;

namespace ODIF
{
    public static class MappingExtensions
    {
        #region Initial Mappings
        /// <summary>
        ///     Create a <see cref = "InitialMappingConnector" /> from two channel source files.
        /// </summary>
        /// <param name="sourcePath"><c>string</c> Path to the source channel file.</param>
        /// <param name="destinationPath"><c>string</c> Path to the destination channel file.</param>
        /// <param name="options"><c>MappingOptions</c>The options that define what type of mapping should occur.</param>
        /// <returns>
        ///     <see cref = "InitialMappingConnector" />
        /// </returns>
        public static InitialMappingConnector CreateMapping(string sourcePath, string destinationPath,
            MappingOptions options = MappingOptions.normal)
        {
            // Any exception is swallowed, including a path with no entry in Global.Hashes, so the
            // caller gets an empty connector instead of an error.
            try
            {
                InitialMappingConnector connector = new InitialMappingConnector(Global.Hashes[sourcePath]);
                connector.Mappings.Add(Global.Hashes[destinationPath]);
                return connector;
            }
            catch
            {
                return new InitialMappingConnector();
            }
        }

        public static InitialMappingConnector CreateMapping(DeviceChannel sourcePath, DeviceChannel destinationPath,
            MappingOptions options = MappingOptions.normal)
        {
            // Only these two pairings throw. A null argument fails both type checks and falls
            // through.
            if (sourcePath is Button && destinationPath is JoyAxis)
            {
                throw new Exception("Button to axis mapping not supported");
            }
            else if (sourcePath is JoyAxis && destinationPath is Button)
            {
                throw new Exception("Axis to button mapping not supported");
            }
            // The collection initializer calls Add on the Mappings collection that already exists.
            // It does not replace that collection.
            return new InitialMappingConnector(sourcePath) { Mappings = { destinationPath } };
        }

        public enum MappingOptions
        {
            normal,
            buttonToAxis
        }

        #endregion Initial Mappings

        #region toSerializable

        /// <summary>
        /// Recurses once per nesting level of Connectors. Every channel in Mappings must have an
        /// entry in Global.InverseHashes for the lookup to succeed.
        /// </summary>
        public static SerializableMappingConnector toSerializable(this MappingConnector connector)
        {
            var simpleConnector = new SerializableMappingConnector();
            simpleConnector.Connectors = new List<SerializableMappingConnector>();
            simpleConnector.Mappings = new List<string>();
            foreach (var item in connector.Connectors)
                simpleConnector.Connectors.Add(item.toSerializable());
            foreach (var item in connector.Mappings)
                simpleConnector.Mappings.Add(Global.InverseHashes[item]);
            return simpleConnector;
        }

        #endregion toSerializable

        #region toBasicMappings

        /// <summary>
        /// Short-circuiting keeps First() from running on an empty or null collection. For example,
        /// one connector with no sub-connectors and one channel yields BasicMapping(false, source,
        /// that channel). Two connectors, or null Connectors, yield an advanced mapping with no
        /// destination.
        /// </summary>
        public static BasicMapping toBasicMapping(this Mapping mapping)
        {
            if (mapping.Mappings.Count() == 1
                && mapping.Mappings.First().Connectors != null
                && mapping.Mappings.First().Connectors.Count() == 0
                && mapping.Mappings.First().Mappings != null
                && mapping.Mappings.First().Mappings.Count() == 1)
            {
                return new BasicMapping(false, mapping.SourceChannel, mapping.Mappings.First().Mappings.First());
            }
            else
            {
                return new BasicMapping(true, mapping.SourceChannel);
            }
        }

        /// <summary>
        /// Null or empty Connectors plus exactly one destination gives a simple pair. Null
        /// Mappings, or zero or several destinations, gives an advanced mapping.
        /// </summary>
        public static BasicMapping toBasicMapping(this InitialMappingConnector mapping)
        {
            if (mapping.Connectors == null || mapping.Connectors.Count() == 0)
            {
                if (mapping.Mappings != null && mapping.Mappings.Count() == 1)
                {
                    return new BasicMapping(false, mapping.SourceChannel, mapping.Mappings.First());
                }
            }
            return new BasicMapping(true, mapping.SourceChannel);
        }

        #endregion toBasicMappings

        #region SimplifyMappings
        public static void SimplifyMappings()
        {
            Console.WriteLine("Before merging: " + Global.Mappings.Count());
            // Iterates over a ToList snapshot, so removing entries from Global.Mappings inside the
            // loop does not break enumeration.
            foreach (var iConnector in Global.Mappings.ToList())
            {
                if (iConnector.SourceChannel == null)
                {
                    Global.Mappings.Remove(iConnector);
                    continue;
                }
                // A connector whose destinations all have blank referenceHandle values is dropped
                // only when it also has no sub-connectors. Otherwise it goes on to merging.
                if (iConnector.Mappings.Count == 0
                    || iConnector.Mappings.Where(c => !string.IsNullOrWhiteSpace(c.referenceHandle)).Count() == 0)
                {
                    if (iConnector.Connectors.Count == 0)
                    {
                        Global.Mappings.Remove(iConnector);
                        continue;
                    }
                }
                // iConnector is still in Global.Mappings at this point, so First always finds at
                // least iConnector itself. For example, if A precedes B and both share a source, B
                // matches A. A itself continues unchanged at the next line.
                var matchingConnector = Global.Mappings.Where(c => c.SourceChannel == iConnector.SourceChannel).First();
                if (iConnector == matchingConnector) continue;
                foreach (var handle in iConnector.Mappings.ToList())
                {
                    // Each handle leaves iConnector whether or not the target already had it, so
                    // duplicates are dropped.
                    if (!matchingConnector.Mappings.Contains(handle))
                    {
                        matchingConnector.Mappings.Add(handle);
                    }
                    iConnector.Mappings.Remove(handle);
                }
                foreach (var connector in iConnector.Connectors.ToList())
                {
                    // A sub-connector is skipped if the target already holds the same object or
                    // one with the same InstanceGuid.
                    if (!matchingConnector.Connectors.Contains(connector) && matchingConnector.Connectors
                        .Where(c => c.InstanceGuid == connector.InstanceGuid)
                        .Count() == 0)
                    {
                        matchingConnector.Connectors.Add(connector);
                    }
                    iConnector.Connectors.Remove(connector);
                }
                // The emptied connector is removed after its contents move, leaving one entry per
                // source channel.
                Global.Mappings.Remove(iConnector);
            }
            Console.WriteLine("After merging: " + Global.Mappings.Count());
        }
        #endregion
    }
}
