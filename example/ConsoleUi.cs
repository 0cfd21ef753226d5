/*
 * Example UI that receives the prompt, command, connection, notification and Fb4H callbacks
 * registered in the container, and turns each one into a single text line. Every callback goes
 * through Add, which appends the line to Events under a lock and then prints it when Print is set,
 * so the order in which callbacks arrived can be read back from Events.
 */
using System;
using System.Collections.Generic;
using BluetoothLE.Core.BusinessLayer.Communication;
using BluetoothLE.Core.BusinessLayer.DataStructures;
using BluetoothLE.Core.BusinessLayer.Fb4H;
using Foundation.Core.BusinessLayer.CommandProcessor;
using Foundation.Core.BusinessLayer.Commands;
using Foundation.Core.BusinessLayer.Configuration;
using Foundation.Core.BusinessLayer.Manager;

namespace HearingRemote.Example
{
    /// <summary>
    /// The example's UI: prints each callback and keeps a line for it in <see cref="Events"/>.
    /// </summary>
    public class ConsoleUi : IPromptManager, ICommandProcessorCallback, IBleConnectionCallback, IBleNotificationCallback, IFb4HNewDataCallback
    {
        /// <summary>
        /// One line per callback, oldest first.
        /// </summary>
        public List<string> Events { get; } = new List<string>();

        /// <summary>
        /// Whether callbacks are printed.
        /// </summary>
        public bool Print { get; set; } = true;

        public void InvokeRateTheAppPrompt(object screenReference) => Add("rate the app prompt");

        /// <summary>
        /// The as cast gives null for a command that is not a Command, which leaves the type blank
        /// in the line.
        /// </summary>
        public void CommandProcessed(CommandProcessingStatus status, ICommand command) => Add($"command {(command as Command)?.CommandType}: {status}");

        public void ConnectionChanged(EnumBleConnectionState connectionState) => Add($"connection: {connectionState}");

        /// <summary>
        /// Describe flattens per-side integer dictionaries; any other value is formatted with
        /// Convert.ToString.
        /// </summary>
        public void NotificationReceived(string characteristicUuid, object value) => Add($"notification {characteristicUuid}: {Describe(value)}");

        /// <summary>
        /// Two overloads share this name: one reports new packages from a side, the other a
        /// statistics update.
        /// </summary>
        public void Fb4HDataUpdated(List<Fb4HPackage> fb4HPackages, EnumEarSide earSide) => Add($"fb4h data: {fb4HPackages.Count} packages from {earSide}");

        public void Fb4HDataUpdated(bool listeningEffortNewlyAvailable) => Add($"fb4h statistics updated, listening effort new: {listeningEffortNewlyAvailable}");

        private static string Describe(object value)
        {
            // Each entry becomes Key=Value, joined by comma and space in the dictionary's
            // enumeration order; for example, two sides holding 80 and 65 give "<side>=80,
            // <side>=65".
            if (value is Dictionary<EnumEarSide, int> perSide)
            {
                var parts = new List<string>();
                foreach (var pair in perSide)
                {
                    parts.Add($"{pair.Key}={pair.Value}");
                }
                return string.Join(", ", parts);
            }
            // Convert.ToString returns an empty string for a null object, so a null notification
            // value prints as nothing.
            return Convert.ToString(value);
        }

        private void Add(string line)
        {
            // The lock protects the List, which is not thread-safe, from callbacks arriving on
            // concurrent threads; code that reads Events while callbacks can still arrive should
            // take the same lock.
            lock (Events)
            {
                Events.Add(line);
            }
            // Printing happens outside the lock, so under concurrency the printed order can differ
            // from the order in Events.
            if (Print)
            {
                Console.WriteLine("  [ui] " + line);
            }
        }
    }
}
