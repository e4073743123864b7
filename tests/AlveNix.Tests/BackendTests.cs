using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Text;
using AlveNix.Mellalio.Core;
using AlveNix.Mellalio.Core.Http;
using AlveNix.Mellalio.Core.XmlRpc;
using DorlaRix.Backend;
using DorlaRix.Backend.Net;
using DorlaRixBackend.Portable;
using SQLite;
using Xunit;

namespace AlveNix.Tests
{
    public class BackendTests
    {
        public BackendTests()
        {
            TestHost.Init();
        }

        private static SQLiteAsyncConnection Db
        {
            get { return (SQLiteAsyncConnection)new DatabaseService().Connection.NativeHandle; }
        }

        [Fact]
        public void SettingsSavedByOneServiceAreReadByTheNext()
        {
            Db.DeleteAllAsync<SettingsService.SettingsTable>().Wait();
            var first = new SettingsService(new DatabaseService());
            Assert.False(first.Valid);
            first.AccountUID = "acc";
            first.ProfileUID = "prof";
            Assert.False(first.Valid);
            first.ControlChannelDNS = "127.0.0.1";
            Assert.True(first.Valid);
            first.Port = 4443;
            first.Save().Wait();

            var second = new SettingsService(new DatabaseService());
            Assert.Equal("acc", second.AccountUID);
            Assert.Equal(4443, second.Port);
            second.ProfileName = "Phones";
            second.Save().Wait();

            Assert.Equal("Phones", new SettingsService(new DatabaseService()).ProfileName);
            Assert.Equal(1, Db.Table<SettingsService.SettingsTable>().CountAsync().Result);
        }

        [Fact]
        public void DatabaseServiceCreatesItsTables()
        {
            var tables = Db.QueryScalarsAsync<string>("select name from sqlite_master where type = 'table'").Result;
            Assert.Contains("Alert", tables);
            Assert.Contains("SettingsTable", tables);
        }

        [Fact]
        public void LoginMessageIsReadBackAndAFaultReadsAsFault()
        {
            var login = new XmlRpcStruct();
            login.Add(Mellalio2SlaveProtocol.KEY_CUSTOMER_PWORD, "secret");
            var stream = new MemoryStream();
            XmlRpcMessage.BuildLoginMessage(login).Serialize(stream);
            stream.Position = 0;
            var request = (XmlRpcRequest)XmlRpcMessage.Deserialize(stream);
            Assert.Equal(Mellalio2SlaveProtocol.METHOD_LOGIN, request.method);
            Assert.Equal("secret", ((Hashtable)request.args[0])[Mellalio2SlaveProtocol.KEY_CUSTOMER_PWORD]);

            stream = new MemoryStream();
            new XmlRpcMessage(XmlRpcResponse.FromFault(4, "bad login")).Serialize(stream);
            stream.Position = 0;
            var response = (XmlRpcResponse)XmlRpcMessage.Deserialize(stream);
            Assert.True(response.IsFault);
            Assert.Equal("bad login", response.Fault.faultString);
        }

        [Fact]
        public void ByteFormatterShowsSizesInTheLargestUnit()
        {
            Assert.Equal("512 B", string.Format(new ByteFormatter(), "{0:K}", 512L));
            Assert.Equal("1.5 KB", string.Format(new ByteFormatter(), "{0:K}", 1536L));
            Assert.Equal("4 GB", string.Format(new ByteFormatter(), "{0:K}", 4L * 1024 * 1024 * 1024));
        }

        [Fact]
        public void SoftwareJobComponentTypesItsInputVariables()
        {
            var component = new SoftwareJobComponent(new componentDto
            {
                uid = "c1",
                inputVariables = new[]
                {
                    new componentVariableDto { name = "reboot", type = "boolean", defaultVal = "true" },
                    new componentVariableDto { name = "at", type = "timestamp", defaultVal = "2026-01-02T03:04:05" },
                    new componentVariableDto { name = "path", type = "string", defaultVal = "/tmp" },
                    new componentVariableDto { name = "count", type = "number", defaultVal = "3" },
                    new componentVariableDto { name = "result", type = "string", direction = true },
                }
            });

            var vars = component.InputVariables.ToList();
            Assert.Equal(new[] { "reboot", "at", "path", "count" }, vars.Select(v => v.Name));
            Assert.True(((SoftwareJobComponentValue<bool>)vars[0]).Value);
            Assert.Equal(new DateTime(2026, 1, 2, 3, 4, 5), ((SoftwareJobComponentValue<DateTime>)vars[1]).Value);
            Assert.Equal("/tmp", vars[2].NewValueAsString());
            Assert.IsType<SoftwareJobComponentValue<string>>(vars[3]);
            Assert.Empty(new SoftwareJobComponent(new componentDto()).InputVariables);
        }

        [Fact]
        public void ProfileOrdersOnlineDevicesFirstAndFiltersOnline()
        {
            var dto = new profileDto
            {
                name = "Office",
                uid = "p1",
                devices = new[]
                {
                    new deviceDto { id = 1, hostname = "zeta", sessionId = Guid.NewGuid().ToString() },
                    new deviceDto { id = 2, hostname = "alpha" },
                    new deviceDto { id = 3, hostname = "beta", sessionId = Guid.NewGuid().ToString() },
                },
                favourites = new[] { new deviceDto { id = 4, hostname = "gamma" } }
            };
            var profile = new Profile(dto, null, null);
            Assert.Equal(new[] { "beta", "zeta", "alpha", "gamma" }, profile.Select(d => d.HostName));
            Assert.True(profile.Single(d => d.Id == 4).IsFavourite);

            profile.FilteredOnline = true;
            Assert.Equal(new[] { "beta", "zeta" }, profile.Select(d => d.HostName));
        }
    }
}
