/*
 * Two JSON marshallers for created-object upload responses, each holding a stream factory that
 * GetStreamContent wraps as HTTP content. The resumable variant reads the JSON body only when the
 * response is 200 OK.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Autodesk.Http;
using Autodesk.Http.Fluent;
using Autodesk.Http.Fluent.Implementation;

namespace Autodesk.Storage.Client.Entities
{
  public class RawUploadResponseMarshaller : DefaultJsonResponseMarshaller<CreatedObjectDetails>
  {
    private readonly Func<Stream> input;

    public RawUploadResponseMarshaller(ISerializationSettingsProvider serializationSettingsProvider, Func<Stream> input) : base(serializationSettingsProvider)
    {
      this.input = input;
    }

    public HttpContent GetStreamContent()
    {
      // The factory runs on every call, so each call gets a fresh stream.
      return new StreamContent(this.input());
    }  
  }

  public class ResumableUploadResponseMarshaller : DefaultJsonResponseMarshaller<CreatedObjectDetails>
  {
    private readonly Func<Stream> input;

    public ResumableUploadResponseMarshaller(ISerializationSettingsProvider serializationSettingsProvider, Func<Stream> input) : base(serializationSettingsProvider)
    {
      this.input = input;
    }

    public HttpContent GetStreamContent()
    {
      return new StreamContent(this.input());
    }

    protected override async Task MarshalAsync(JsonResponse<CreatedObjectDetails> output, HttpResponseMessage input)
    {
      // Intermediate chunks answered with 202 Accepted skip the JSON read; only the last chunk's
      // OK response carries object details.
      if (input.StatusCode == System.Net.HttpStatusCode.OK)
      {
        await base.MarshalAsync(output, input).ConfigureAwait(false);
      }
    }
  }
}
