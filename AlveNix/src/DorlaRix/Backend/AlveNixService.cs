using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading.Tasks;

namespace DorlaRix.Backend
{
    [ServiceContract(Namespace = "http://ws.cs.alvenix.com/")]
    [XmlSerializerFormat]
    public interface IAlveNixService
    {
        [OperationContract]
        profileDto[] getProfileList();

        [OperationContract]
        searchResultDto search(string type, variableDto[] variables);

        [OperationContract]
        monitorAlertDto[] getMonitorAlerts();

        [OperationContract]
        bool getIsMonitorAlertResolved(string alertUid);

        [OperationContract]
        componentDto[] getFavouriteComponentList();

        [OperationContract]
        string setFavouriteForDevice(long deviceId, bool option, bool favourite);

        [OperationContract]
        string runQuickJobOnDevice(string componentUid, long deviceId, jobVariableDto[] variables);

        [OperationContract]
        void updateLocation(double latitude, double longitude);

        [OperationContract]
        globalSetting[] getSettings();

        [OperationContract]
        variableDto[] getVariables();

        [OperationContract]
        tunnelResponseDto getTunnel(tunnelRequestDto request);
    }

    /// <summary>
    /// The web service client. The token travels in the HTTP header named tokenName, or sessionId when that is empty.
    /// </summary>
    public class AlveNixService : ClientBase<IAlveNixService>
    {
        public AlveNixService(string address, string token, string tokenName)
            : base(CreateBinding(address), new EndpointAddress(address))
        {
            Endpoint.EndpointBehaviors.Add(new TokenHeader(string.IsNullOrEmpty(tokenName) ? "sessionId" : tokenName, token));
        }

        private static BasicHttpBinding CreateBinding(string address)
        {
            var secure = address.StartsWith("https:", StringComparison.OrdinalIgnoreCase);
            return new BasicHttpBinding(secure ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None) { MaxReceivedMessageSize = int.MaxValue };
        }

        public profileDto[] getProfileList() { return Channel.getProfileList(); }
        public IAsyncResult BegingetProfileList(AsyncCallback callback, object state) { return Begin(getProfileList, callback, state); }
        public profileDto[] EndgetProfileList(IAsyncResult result) { return End<profileDto[]>(result); }

        public searchResultDto search(string type, variableDto[] variables) { return Channel.search(type, variables); }
        public IAsyncResult Beginsearch(string type, variableDto[] variables, AsyncCallback callback, object state) { return Begin(() => search(type, variables), callback, state); }
        public searchResultDto Endsearch(IAsyncResult result) { return End<searchResultDto>(result); }

        public monitorAlertDto[] getMonitorAlerts() { return Channel.getMonitorAlerts(); }
        public IAsyncResult BegingetMonitorAlerts(AsyncCallback callback, object state) { return Begin(getMonitorAlerts, callback, state); }
        public monitorAlertDto[] EndgetMonitorAlerts(IAsyncResult result) { return End<monitorAlertDto[]>(result); }

        public bool getIsMonitorAlertResolved(string alertUid) { return Channel.getIsMonitorAlertResolved(alertUid); }
        public IAsyncResult BegingetIsMonitorAlertResolved(string alertUid, AsyncCallback callback, object state) { return Begin(() => getIsMonitorAlertResolved(alertUid), callback, state); }
        public bool EndgetIsMonitorAlertResolved(IAsyncResult result) { return End<bool>(result); }

        public componentDto[] getFavouriteComponentList() { return Channel.getFavouriteComponentList(); }
        public IAsyncResult BegingetFavouriteComponentList(AsyncCallback callback, object state) { return Begin(getFavouriteComponentList, callback, state); }
        public componentDto[] EndgetFavouriteComponentList(IAsyncResult result) { return End<componentDto[]>(result); }

        public string setFavouriteForDevice(long deviceId, bool option, bool favourite) { return Channel.setFavouriteForDevice(deviceId, option, favourite); }
        public IAsyncResult BeginsetFavouriteForDevice(long deviceId, bool option, bool favourite, AsyncCallback callback, object state) { return Begin(() => setFavouriteForDevice(deviceId, option, favourite), callback, state); }
        public string EndsetFavouriteForDevice(IAsyncResult result) { return End<string>(result); }

        public string runQuickJobOnDevice(string componentUid, long deviceId, jobVariableDto[] variables) { return Channel.runQuickJobOnDevice(componentUid, deviceId, variables); }
        public IAsyncResult BeginrunQuickJobOnDevice(string componentUid, long deviceId, jobVariableDto[] variables, AsyncCallback callback, object state) { return Begin(() => runQuickJobOnDevice(componentUid, deviceId, variables), callback, state); }
        public string EndrunQuickJobOnDevice(IAsyncResult result) { return End<string>(result); }

        public void updateLocation(double latitude, double longitude) { Channel.updateLocation(latitude, longitude); }
        public IAsyncResult BeginupdateLocation(double latitude, double longitude, AsyncCallback callback, object state) { return Begin(() => { updateLocation(latitude, longitude); return true; }, callback, state); }
        public void EndupdateLocation(IAsyncResult result) { End<bool>(result); }

        public globalSetting[] getSettings() { return Channel.getSettings(); }

        public variableDto[] getVariables() { return Channel.getVariables(); }

        public tunnelResponseDto getTunnel(tunnelRequestDto request) { return Channel.getTunnel(request); }

        public Task<tunnelResponseDto> beginGetTunnelAsync(tunnelRequestDto request) { return Task.Run(() => getTunnel(request)); }

        // Runs the call on the thread pool; the task is the IAsyncResult, completed before the callback runs.
        private static IAsyncResult Begin<T>(Func<T> call, AsyncCallback callback, object state)
        {
            var completion = new TaskCompletionSource<T>(state);
            Task.Run(call).ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    completion.SetException(t.Exception.InnerExceptions);
                }
                else
                {
                    completion.SetResult(t.Result);
                }

                if (callback != null)
                {
                    callback(completion.Task);
                }
            }, TaskContinuationOptions.ExecuteSynchronously);
            return completion.Task;
        }

        private static T End<T>(IAsyncResult result)
        {
            return ((Task<T>)result).GetAwaiter().GetResult();
        }

        private class TokenHeader : IEndpointBehavior, IClientMessageInspector
        {
            private readonly string name;
            private readonly string value;

            public TokenHeader(string name, string value)
            {
                this.name = name;
                this.value = value;
            }

            public object BeforeSendRequest(ref Message request, IClientChannel channel)
            {
                object property;
                HttpRequestMessageProperty http;
                if (request.Properties.TryGetValue(HttpRequestMessageProperty.Name, out property))
                {
                    http = (HttpRequestMessageProperty)property;
                }
                else
                {
                    http = new HttpRequestMessageProperty();
                    request.Properties.Add(HttpRequestMessageProperty.Name, http);
                }

                http.Headers[name] = value;
                return null;
            }

            public void AfterReceiveReply(ref Message reply, object correlationState) { }

            public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime) { clientRuntime.ClientMessageInspectors.Add(this); }

            public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters) { }

            public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher) { }

            public void Validate(ServiceEndpoint endpoint) { }
        }
    }
}
