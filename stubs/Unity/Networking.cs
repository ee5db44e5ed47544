// Stand-in for UnityEngine.Networking: the request is really sent over HTTP.
namespace UnityEngine.Networking;

/// <summary>
/// Sends over real HTTP through one shared HttpClient and puts every header on the body's content
/// headers. It reads uploadHandler and downloadHandler with no null check, though Unity allows
/// either to be null.
/// </summary>
public class UploadHandlerRaw(byte[] data)
{
    internal readonly byte[] data = data;
}

public class DownloadHandlerBuffer
{
    public string text { get; internal set; } = "";
}

public class UnityWebRequest(string url, string method) : IDisposable
{
    public enum Result { InProgress, Success, ConnectionError, ProtocolError }

    static readonly HttpClient client = new();
    readonly List<(string, string)> headers = [];
    public UploadHandlerRaw uploadHandler;
    public DownloadHandlerBuffer downloadHandler;
    public Result result { get; private set; }
    public string error { get; private set; }

    public void SetRequestHeader(string name, string value) => headers.Add((name, value));

    public AsyncOperation SendWebRequest() => new AsyncOperation { task = Send() };

    async Task Send()
    {
        using HttpRequestMessage request = new(new HttpMethod(method), url) { Content = new ByteArrayContent(uploadHandler.data) };
        foreach ((string name, string value) in headers) request.Content.Headers.TryAddWithoutValidation(name, value);
        try
        {
            HttpResponseMessage response = await client.SendAsync(request);
            downloadHandler.text = await response.Content.ReadAsStringAsync();
            result = response.IsSuccessStatusCode ? Result.Success : Result.ProtocolError;
            if (result != Result.Success) error = "HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase;
        }
        catch (HttpRequestException e)
        {
            result = Result.ConnectionError;
            error = e.Message;
        }
    }

    public void Dispose() { }
}
