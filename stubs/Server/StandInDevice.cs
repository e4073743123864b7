// Stand-in for a remote device reached through the tunnel: answers the console from its own state, generated from its
// data (id, host name, user, privacy): audit values, a shell, a process list it removes from, screenshots drawn at the
// requested size, task manager readings; it pings the console after each audit and, once the console signalled
// ready, answers each relayed chunk with the chunk reversed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AlveNix.Mellalio.Core.Agent;
using AlveNix.Mellalio.Core.Messaging;
using AlveNix.Mellalio.Core.XmlRpc;
using DorlaRix.Backend;
using DorlaRix.Backend.Net;

namespace Server
{
    internal sealed class StandInDevice
    {
        private readonly deviceDto device;
        private readonly List<int> processes;
        private readonly HashSet<Guid> pings = new HashSet<Guid>();
        private volatile bool relaying;
        private int pingsAnswered;

        public StandInDevice(deviceDto device)
        {
            this.device = device;
            processes = new[] { 4 }.Concat(Enumerable.Range(1, 5).Select(k => (int)(device.id % 1000) * 10 + k)).ToList();
        }

        public Guid Session
        {
            get { return Guid.Parse(device.sessionId); }
        }

        public int PingsAnswered
        {
            get { return pingsAnswered; }
        }

        public void Attach(DeviceChannel channel)
        {
            channel.ControlMessage += message => Handle(channel, message);
            channel.ObjectMessage += (header, request) => channel.Send(new RPCHeader(false, header.MessageId, header.DeviceId), Answer(request));
            channel.Relay += data => { if (relaying) { channel.SendRelay(((byte[])data).Reverse().ToArray()); } };
        }

        private void Handle(DeviceChannel channel, XmlRpcIncomingControlMessage message)
        {
            if (!message.IsRequest)
            {
                lock (pings)
                {
                    if (pings.Remove(message.MessageId))
                    {
                        pingsAnswered++;
                    }
                }

                return;
            }

            XmlRpcRequest request = message.GetRequest;
            Console.WriteLine("device {0} {1} {2}", device.hostname, request.method, string.Join(" ", request.args.Select(a => a is object[] list ? string.Join(",", list) : a)));
            object[] answer = null;
            if (request.method == XmlRpcMethod.GetDeviceInfo)
            {
                answer = new object[] { Audit() };
            }
            else if (request.method == XmlRpcMethod.ScreenShot)
            {
                byte[] image = Screenshot((string)request.args[0]);
                answer = image == null ? new object[] { "Unknown size " + request.args[0] } : new object[] { "OK", image };
            }
            else if (request.method == XmlRpcMethod.CmdShellWrite)
            {
                Send(channel, XmlRpcMethod.CmdShellReceive, true, new object[] { Run((string)request.args[0]) + "\r\n" }, Guid.NewGuid());
            }
            else if (request.method == XmlRpcMethod.KillProcesses)
            {
                int[] ids = ((object[])request.args[0]).Select(Convert.ToInt32).ToArray();
                lock (processes)
                {
                    int[] unknown = ids.Where(id => !processes.Contains(id)).ToArray();
                    processes.RemoveAll(ids.Contains);
                    answer = new object[] { unknown.Length == 0 ? "OK" : "No process " + string.Join(",", unknown) };
                }
            }
            else if (request.method == XmlRpcMethod.Vnc)
            {
                answer = new object[] { device.privacyOn ? "Remote control refused: privacy is on" : "OK" };
            }
            else if (request.method == XmlRpcMethod.Ready)
            {
                relaying = true;
            }
            else
            {
                answer = new object[] { "Unknown method " + request.method };
            }

            if (answer != null)
            {
                Send(channel, XmlRpcMethod.Empty, false, answer, message.MessageId);
            }

            if (request.method == XmlRpcMethod.GetDeviceInfo)
            {
                Guid ping = Guid.NewGuid();
                lock (pings)
                {
                    pings.Add(ping);
                }

                Send(channel, XmlRpcMethod.Ping, true, new object[] { DateTime.UtcNow }, ping);
            }
        }

        private void Send(DeviceChannel channel, XmlRpcMethod method, bool isRequest, object[] values, Guid messageId)
        {
            channel.Send(new XmlRpcOutgoingControlMessage(method, values, Session, isRequest) { MessageId = messageId });
        }

        private string Run(string command)
        {
            string[] words = command.Trim().Split(new[] { ' ' }, 2);
            switch (words[0].ToLowerInvariant())
            {
                case "echo":
                    return words.Length > 1 ? words[1] : "ECHO is on.";
                case "hostname":
                    return device.hostname;
                case "whoami":
                    return device.hostname.ToLowerInvariant() + "\\" + device.lastUser;
                case "tasklist":
                    lock (processes)
                    {
                        return string.Join("\r\n", processes);
                    }
                default:
                    return "'" + words[0] + "' is not recognized as an internal or external command.";
            }
        }

        // The audit in the i/n/o/f/v shape: instance, namespace, object, property, value.
        private Hashtable Audit()
        {
            long id = device.id;
            string os = "Microsoft Windows 10 Pro|C:\\Windows|\\Device\\Harddisk0\\Partition" + (1 + id % 3);
            string cpu = "Intel(R) Core(TM) i5-" + (4000 + id % 6000) + "  CPU @ 3.20GHz";
            string[][] values =
            {
                new[] { os, "root\\cimv2", "Win32_operatingsystem", "version", "10.0." + (19041 + id % 100) },
                new[] { os, "root\\cimv2", "Win32_operatingsystem", "servicepackmajorversion", (id % 3).ToString() },
                new[] { os, "root\\cimv2", "Win32_operatingsystem", "64BitOs", (id % 2 == 1).ToString() },
                new[] { cpu, "root\\cimv2", "Win32_processor", "name", cpu },
                new[] { device.hostname, "root\\cimv2", "Win32_computersystem", "totalphysicalmemory", ((4L + id % 4) << 30).ToString() },
                new[] { device.hostname, "root\\cimv2", "Win32_computersystem", "manufacturer", "Stand-in Systems" },
                new[] { device.hostname, "root\\cimv2", "Win32_computersystem", "model", "SI-" + id },
                new[] { "BIOS", "root\\cimv2", "Win32_bios", "serialnumber", "SN" + id.ToString("D8") },
                new[] { "Agent", "MellalioCustom", "Agent", "LocalIPEndPoint", "10.0." + (id / 256 % 256) + "." + (id % 256) },
                new[] { "Agent", "MellalioCustom", "Agent", "MellalioVersion", "5.1." + (id % 10) },
            };
            var audit = new Hashtable();
            for (int i = 0; i < values.Length; i++)
            {
                audit[i.ToString()] = new Hashtable { { "i", values[i][0] }, { "n", values[i][1] }, { "o", values[i][2] }, { "f", values[i][3] }, { "v", values[i][4] } };
            }

            return audit;
        }

        // A grey-scale PGM image: "S" is 80x60, "M" 320x240.
        private byte[] Screenshot(string size)
        {
            int width = size == "S" ? 80 : size == "M" ? 320 : 0;
            if (width == 0)
            {
                return null;
            }

            int height = width * 3 / 4;
            byte[] header = Encoding.ASCII.GetBytes("P5 " + width + " " + height + " 255\n");
            byte[] image = new byte[header.Length + width * height];
            header.CopyTo(image, 0);
            for (int p = 0; p < width * height; p++)
            {
                image[header.Length + p] = (byte)(p % width + p / width + device.id);
            }

            return image;
        }

        private object Answer(object request)
        {
            var live = request as LiveSummaryRequest;
            return live != null
                ? new LiveSummaryResponse { ScreenShot = Screenshot("S"), TaskManager = TaskManager(new TaskManagerRequest()) }
                : (object)TaskManager((TaskManagerRequest)request);
        }

        // One reading of each kind newer than the request's last ones, computed from the process list.
        private TaskManagerResponse TaskManager(TaskManagerRequest request)
        {
            DateTime now = DateTime.Now;
            var response = new TaskManagerResponse { ProcessorCount = 2 + (int)(device.id % 3) * 2, DateTimeNow = now };
            lock (processes)
            {
                processes.ForEach(p => response.Add(new TaskManagerProcess(p)));
                if (now > request.CPULastReading)
                {
                    response.Add(new CPUReading(now, processes.Count * 7.5f));
                }

                if (now > request.MemoryLastReading)
                {
                    response.Add(new MemoryReading(now, processes.Count * 128f));
                }

                if (now > request.DiskLastReading)
                {
                    response.Add(new DiskReading(now, device.id % 100));
                }
            }

            return response;
        }
    }
}
