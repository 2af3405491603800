// Stand-in for System.ServiceModel.Web.WebFaultException<T> of .NET Framework, which Mono's runtime
// System.ServiceModel.Web.dll lacks (only its reference assembly has it). Compiled into pmintsrv, where
// it takes the reference assembly's place. WebFaultErrorHandler is the service behaviour (named in
// pmintsrv's web.config) that turns such a fault into the reply .NET gives: the fault's HTTP status
// with its Detail as the JSON body, e.g. 200 {"Desc":"...","Status":133}; any other error gets an empty 400
// (a request body that cannot be read) or 500, as .NET's web host answers, and never reaches Mono's fault writer.
using System.Collections.ObjectModel;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace System.ServiceModel.Web
{
    public class WebFaultException<T> : FaultException<T>
    {
        public WebFaultException(T detail, HttpStatusCode statusCode) : base(detail)
        {
            StatusCode = statusCode;
        }

        public HttpStatusCode StatusCode { get; private set; }
    }

    public class WebFaultErrorHandler : BehaviorExtensionElement, IServiceBehavior, IErrorHandler
    {
        public override Type BehaviorType { get { return typeof(WebFaultErrorHandler); } }

        protected override object CreateBehavior() { return new WebFaultErrorHandler(); }

        public void AddBindingParameters(ServiceDescription description, ServiceHostBase host,
                                         Collection<ServiceEndpoint> endpoints, BindingParameterCollection parameters) { }

        public void ApplyDispatchBehavior(ServiceDescription description, ServiceHostBase host)
        {
            foreach (ChannelDispatcherBase dispatcher in host.ChannelDispatchers)
                ((ChannelDispatcher)dispatcher).ErrorHandlers.Add(this);
        }

        public void Validate(ServiceDescription description, ServiceHostBase host) { }

        public bool HandleError(Exception error) { return false; }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            Type typeFault = error.GetType();
            HttpResponseMessageProperty response = new HttpResponseMessageProperty();
            if (typeFault.IsGenericType && typeFault.GetGenericTypeDefinition() == typeof(WebFaultException<>))
            {
                object objDetail = typeFault.GetProperty("Detail").GetValue(error, null);
                fault = Message.CreateMessage(version, null, objDetail, new DataContractJsonSerializer(objDetail.GetType()));
                fault.Properties.Add(WebBodyFormatMessageProperty.Name, new WebBodyFormatMessageProperty(WebContentFormat.Json));
                response.StatusCode = (HttpStatusCode)typeFault.GetProperty("StatusCode").GetValue(error, null);
                response.Headers[HttpResponseHeader.ContentType] = "application/json; charset=utf-8";
            }
            else
            {
                // A request body that cannot be read is the caller's error (400), any other the service's (500).
                fault = Message.CreateMessage(version, null);
                response.StatusCode = (error is SerializationException) ? HttpStatusCode.BadRequest : HttpStatusCode.InternalServerError;
                response.SuppressEntityBody = true;
            }
            fault.Properties.Add(HttpResponseMessageProperty.Name, response);
        }
    }
}
