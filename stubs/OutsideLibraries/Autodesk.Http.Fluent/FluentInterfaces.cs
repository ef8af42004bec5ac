// Stand-in for the outside library Autodesk.Http.Fluent: a REST request described step by step.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Http.Fluent.Implementation;
using Autodesk.Http.Pipeline;

namespace Autodesk.Http.Fluent
{
    public interface IExtendableFluentRestClient
    {
        /// <summary>
        /// Starts a request; the pipeline's handlers see <paramref name="name"/> as its name.
        /// </summary>
        ISelectMethod BuildRequest(string name);
    }

    public interface IFluentRestClient : IExtendableFluentRestClient, IDisposable
    {
    }

    public interface IFluentRestClientFactory
    {
        IFluentRestClient Create(IRestClientPipelineBuilder builder, RestClientOptions options);
    }

    public interface ISelectMethod
    {
        IBuildRequest GET { get; }

        IBuildRequest POST { get; }

        IBuildRequest PUT { get; }

        IBuildRequest DELETE { get; }
    }

    public interface IBuildRequest
    {
        /// <summary>
        /// Appends <paramref name="fragment"/> to the path as given: callers escape it.
        /// </summary>
        IBuildRequest AddPathFragment(string fragment);

        /// <summary>
        /// Adds a query item, escaped; left out when <paramref name="value"/> is null. A name may repeat.
        /// </summary>
        IBuildRequest QueryItem(string name, object value);

        IBuildRequest QueryItem(bool include, string name, string value);

        IInvoke SendingNoBody { get; }

        IInvoke SendingJsonBody(object body);

        IInvoke SendingBody(Func<HttpContent> body);
    }

    public interface IInvoke
    {
        IInvoke WithProperties(IDictionary<string, object> properties);

        /// <summary>
        /// Left out when <paramref name="value"/> is null.
        /// </summary>
        IInvoke WithHeader(string name, string value);

        /// <summary>
        /// A reply outside 2xx is handed to <paramref name="onFailure"/>, and what it returns is thrown;
        /// when it returns null, the response comes back with its status and no body.
        /// </summary>
        IInvoke WithExceptionOnFailure(Func<HttpResponseMessage, Task<FluentRestException>> onFailure);

        Task<JsonResponse<T>> GetResponseAsync<T>(CancellationToken ct = default);

        Task<EmptyResponse> SendAsync(CancellationToken ct = default);

        Task<T> SendAsync<T>(ErrorResponseMarshaller<T> marshaller, CancellationToken ct) where T : FluentResponse, new();
    }
}
