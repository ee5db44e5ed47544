// Stand-in for Windows' dictation: a device that the host hands what the microphone heard; silence stops it, as on Windows.

namespace UnityEngine.Windows.Speech;

/// <summary>
/// Keeps started recognizers in one static list. Hear passes text to each and resets its silence
/// clock, and Listen stops any silent for 20 seconds and raises DictationComplete.
/// </summary>
public enum ConfidenceLevel { High }

public enum DictationCompletionCause { TimeoutExceeded }

public enum SpeechSystemStatus { Stopped, Running }

public class DictationRecognizer
{
    const float AutoSilenceTimeoutSeconds = 20f;
    static readonly List<DictationRecognizer> running = new();
    float heardAt;

    public event Action<string, ConfidenceLevel> DictationResult;
    public event Action<string, int> DictationError { add { } remove { } }
    public event Action<DictationCompletionCause> DictationComplete;

    public SpeechSystemStatus Status => running.Contains(this) ? SpeechSystemStatus.Running : SpeechSystemStatus.Stopped;

    public void Start()
    {
        if (!running.Contains(this)) running.Add(this);
        heardAt = Time.time;
    }

    public void Stop() => running.Remove(this);

    public void Dispose() => Stop();

    // The microphone heard text.
    public static void Hear(string text)
    {
        foreach (DictationRecognizer recognizer in running.ToArray())
        {
            recognizer.heardAt = Time.time;
            recognizer.DictationResult?.Invoke(text, ConfidenceLevel.High);
        }
    }

    internal static void Listen()
    {
        foreach (DictationRecognizer recognizer in running.ToArray())
        {
            if (Time.time - recognizer.heardAt < AutoSilenceTimeoutSeconds) continue;
            recognizer.Stop();
            recognizer.DictationComplete?.Invoke(DictationCompletionCause.TimeoutExceeded);
        }
    }
}
