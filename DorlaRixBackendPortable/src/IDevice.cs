/*
 * Contract for a remote device as seen by the app. It covers identity and inventory details,
 * connection and error state, and asynchronous actions: screenshots, quick jobs, killing
 * processes, a remote shell, live summary and task manager queries, and remote VNC over a relay
 * channel.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AlveNix.Mellalio.Core.Agent;

namespace DorlaRixBackend.Portable
{
    public interface IDevice
    {
        /// <summary>
        /// These relay members have the same signatures as CreateRelayChannel and
        /// AcceptClientForRelaying on IMellalioConnection.
        /// </summary>
        int CreateRelayChannel();
        Task SignalReady();
        Task<bool> InitializeRemoteVnc();
        Task AcceptClientForRelaying();
        /// <summary>
        /// Id is a long, while IControlMessage identifies devices by Guid, so the two identifiers
        /// are not interchangeable.
        /// </summary>
        long Id { get; }
        string Session { get; set; }
        void Connect();
        void Disconnect();
        void ResetError();
        bool IsConnected { get; }
        bool IsConnecting { get; }
        bool IsAuditing { get; }
        string Error { get; }
        bool Online { get; }
        string HostName { get; }
        string IpAddress { get; }
        string LastUser { get; }
        string Description { get; }
        string OSName { get; }
        string Processor { get; }
        string SerialNumber { get; }
        string Memory { get; }
        string Manufacturer { get; }
        string Model { get; }
        string AgentVersion { get; }
        bool IsFavourite { get; }
        /// <summary>
        /// The inputs dictionary maps names to string values, matching
        /// ISoftwareJobComponent.InputVariables, whose variables render their values through
        /// NewValueAsString. The id is also a string, like ISoftwareJobComponent.Id.
        /// </summary>
        Task RunQuickJob(string id, Dictionary<string, string> inputs);
        Task KillProcess(TaskManagerProcess process);
        bool QuickJobBusy { get; }
        bool Privacy { get; }
        byte[] ScreenShot { get; set; }
        string OSArchitecture { get; }
        string ExternalIP { get; }
        Task<byte[]> LargeScreenShot { get; }
        void ToggleFavouriteStatus();
        Task<byte[]> TakeScreenShot();
        Task<byte[]> TakeLargeScreenShot();

        /// <summary>
        /// Shell access pairs a readable sequence of text lines with an asynchronous command
        /// writer.
        /// </summary>
        IEnumerable<string> ShellLines { get; }
        Task WriteShellCommand(string command);
        Task<LiveSummaryResponse> GetLiveSummary();
        Task<TaskManagerResponse> GetTaskManager();
    }
}
