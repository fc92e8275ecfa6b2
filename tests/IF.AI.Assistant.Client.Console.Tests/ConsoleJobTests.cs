/*
 * Runs the console program end to end with Console input and output redirected. RunAsync creates a
 * workspace under a per-instance temp folder, points every storage path there through command-line
 * overrides, and returns all text written to one StringWriter. A test that runs the program twice
 * therefore sees both runs' output. TypeAfter holds typed lines back until a given text appears,
 * so spoken input is answered before the quit command arrives. Voice tests set the process-wide
 * SPEECH_MICROPHONE_WAV and HOME variables, which later tests in the same process still see.
 */
using IF.AI.Assistant.Abstractions.Speech;
using IF.AI.Assistant.Adapter.Speech.Azure.Native;
using IF.AI.Assistant.Client.Console;
using IF.AI.Assistant.Tests;

namespace IF.AI.Assistant.Client.Console.Tests;

/// <summary>
/// Each test runs the console program (Program.Main, its appsettings.json and its composition) on typed
/// input, against the LLM stand-in (stubs/LlmServer) started in-process, with its data in a temp folder.
/// </summary>
public sealed class ConsoleJobTests
{
    /// <summary>
    /// xUnit creates a new instance per test, so each test gets its own temp folder.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("console-").FullName;

    /// <summary>
    /// The writer is never cleared, so output builds up across RunAsync calls in one test.
    /// </summary>
    private readonly StringWriter _output = new();

    /// <summary>
    /// The lines are joined with a trailing newline so the last line is read. After it, ReadLine
    /// returns null, which ends input.
    /// </summary>
    private Task<string> RunAsync(params string[] lines) => RunAsync(new StringReader(string.Join("\n", lines) + "\n"));

    private async Task<string> RunAsync(TextReader input, params string[] settings)
    {
        // CreateDirectory returns the existing folder, so a test may create "ws" and fill it
        // first.
        var workspace = Directory.CreateDirectory(Path.Combine(_dir, "ws")).FullName;
        System.Console.SetIn(input);
        System.Console.SetOut(_output);
        // The extra settings come after the default overrides in the argument list.
        await Program.Main([
            $"--LLM:Endpoint={LlmStandIn.BaseUrl}",
            $"--Workspaces:RootPath={_dir}/root",
            $"--Workspaces:AutoRegister:0:Path={workspace}",
            $"--Sessions:WorkingDirectory={_dir}/sessions",
            $"--Memory:StoragePath={_dir}/memory",
            .. settings,
        ]);
        return _output.ToString();
    }

    /// <summary>Typed input that waits until the output shows a text, then types its lines.</summary>
    private sealed class TypeAfter(StringWriter output, string text, params string[] lines) : TextReader
    {
        /// <summary>
        /// -1 means no line has been read yet, so the first ReadLine still has to wait.
        /// </summary>
        private int _next = -1;

        public override string? ReadLine()
        {
            // Only the first ReadLine waits. If the text never appears within 20 seconds,
            // SpinUntil returns false and the lines are typed anyway.
            if (_next < 0)
            {
                // Console.Out (the synchronized wrapper the logger and the shell write through) is locked, so the
                // output is not read while another thread appends to it.
                SpinWait.SpinUntil(() => { lock (System.Console.Out) return output.ToString().Contains(text); }, TimeSpan.FromSeconds(20));
            }
            // Once every line has been given out, null is returned and the program sees the end of
            // input.
            return ++_next < lines.Length ? lines[_next] : null;
        }
    }

    [Fact]
    public async Task Chat_streams_answers_keeps_history_clears_and_says_goodbye()
    {
        // "History: 4 messages" is two turns of a user and an assistant message each. "never read"
        // follows quit, so it must never be echoed.
        var output = await RunAsync("hello there", "second turn", "/context", "clear", "/context", "quit", "never read");

        Assert.Contains("You said: hello there", output);
        Assert.Contains("You said: second turn", output);
        Assert.Contains("History: 4 messages", output);
        Assert.Contains("History cleared", output);
        Assert.Contains("History: 0 messages", output);
        Assert.EndsWith("Goodbye!" + Environment.NewLine, output);
        Assert.DoesNotContain("never read", output);
    }

    [Fact]
    public async Task Commands_are_handled_and_wrong_ones_reported()
    {
        var image = Path.Combine(_dir, "dot.png");
        // Four bytes are enough for /image to find and attach a file.
        await File.WriteAllBytesAsync(image, [0x89, 0x50, 0x4E, 0x47]);

        // The empty line sits among the commands, after /bogus, and must not break the run.
        var output = await RunAsync(
            "/hat coder", "/context", "/hat off", "/hat list",
            $"/image {image} what is it", "/image missing.png", "/paste", "/voice", "/bogus", "",
            "first", "/session new", "second", "/sessions", "/session restore 2", "/context", "/session restore 9", "exit");

        Assert.Contains("Now wearing: Pair Programmer", output);
        Assert.Contains("Active context scopes: current-hat (coder)", output);
        Assert.Contains("Removed Pair Programmer hat", output);
        Assert.Contains("  security - Security Analyst", output);
        Assert.Contains("You said: what is it [1 image(s)]", output);
        Assert.Contains("Image not found: missing.png", output);
        Assert.Contains("No image found on the clipboard.", output);
        Assert.Contains("Voice services not available", output);
        Assert.Contains("Unknown command: /bogus", output);
        Assert.Contains("Started new session. History cleared.", output);
        Assert.Contains("Sessions (2):", output);
        Assert.Contains("\"second\"", output);
        Assert.Contains("Restored session 2 (4 messages).", output);
        Assert.Contains("History: 4 messages", output);
        Assert.Contains("Error: There is no session 9; 2 saved.", output);
        Assert.Contains("Goodbye!", output);
    }

    [Fact]
    public async Task A_tool_the_model_calls_runs_in_the_workspace()
    {
        // The workspace is created and filled before RunAsync, which reuses it.
        Directory.CreateDirectory(Path.Combine(_dir, "ws"));
        await File.WriteAllTextAsync(Path.Combine(_dir, "ws", "note.txt"), "alpha-note");

        var output = await RunAsync("call read {\"path\":\"note.txt\"}", "quit");

        Assert.Contains("[tool: Read]", output);
        Assert.Contains("Tool Read returned:", output);
        Assert.Contains("alpha-note", output);
    }

    [Fact]
    public async Task A_write_the_user_denies_is_refused_and_leaves_no_file()
    {
        // "n" answers the approval prompt the Write call raises.
        var output = await RunAsync("call write {\"path\":\"a.txt\",\"content\":\"x\"}", "n", "quit");

        Assert.Contains("Allow Write (Mutating risk)", output);
        Assert.Contains("user declined approval for 'Write'", output);
        Assert.False(File.Exists(Path.Combine(_dir, "ws", "a.txt")));
    }

    [Fact]
    public async Task A_user_fact_is_saved_with_consent_and_listed()
    {
        // Each "y" answers one prompt: the user-scope remember call raises two, and the list call
        // one.
        var output = await RunAsync(
            "call memory {\"action\":\"remember\",\"scope\":\"user\",\"fact\":\"User likes green tea\"}", "y", "y",
            "call memory {\"action\":\"list\"}", "y", "quit");

        Assert.Contains("Save facts about you in your user memory", output);
        Assert.Contains("- User likes green tea (user, General)", output);
    }

    [Fact]
    public async Task Spoken_input_is_answered_and_voice_switches_off()
    {
        var microphone = Path.Combine(_dir, "microphone.wav");
        var tts = new NativeAzureTextToSpeech(new SpeechConfiguration { ApiKey = "k", Region = "r", OutputFormat = SpeechOutputFormat.Riff16Khz16BitMonoPcm });
        await File.WriteAllBytesAsync(microphone, await tts.SynthesizeToAudioAsync("hello by voice"));
        Environment.SetEnvironmentVariable("SPEECH_MICROPHONE_WAV", microphone);

        // Lines are typed only once the spoken input has been answered, so "/voice off" cannot
        // arrive before the microphone is heard.
        var output = await RunAsync(
            new TypeAfter(_output, "You said: hello by voice", "/voice off", "quit"),
            "--Voice:Enabled=true", "--Voice:ApiKey=k", "--Voice:Region=r", "--Voice:VoiceName=en-US-JennyNeural");

        Assert.Contains("> hello by voice" + Environment.NewLine, output);
        Assert.Contains("You said: hello by voice", output);
        Assert.Contains("Voice disabled", output);
    }

    [Fact]
    public async Task A_voice_chosen_through_the_voice_tool_is_kept_for_the_next_start()
    {
        // HOME points into the temp folder, so anything kept under the home folder stays there.
        // Clearing SPEECH_MICROPHONE_WAV stops another test's microphone file from feeding speech.
        Environment.SetEnvironmentVariable("HOME", _dir);
        Environment.SetEnvironmentVariable("SPEECH_MICROPHONE_WAV", null);
        string[] voice = ["--Voice:Enabled=true", "--Voice:ApiKey=k", "--Voice:Region=r"];

        // Two separate runs share _dir. The second reports the voice the first one set, showing it
        // persisted.
        await RunAsync(new StringReader("call Voice {\"action\":\"set\",\"voiceName\":\"en-US-GuyNeural\"}\ny\nquit\n"), voice);
        var output = await RunAsync(new StringReader("call Voice {\"action\":\"current\"}\ny\nquit\n"), voice);

        Assert.Contains("Current voice: en-US-GuyNeural", output);
    }
}
