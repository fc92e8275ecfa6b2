using System;

namespace IF.AI.Assistant.Core.Agents.Autonomous
{
    /// <summary>
    /// The agent of a run that is about to start, together with the 'AutonomousRunInput' it will
    /// run on, handed to <see cref="StartAutonomousRunTool.RunStarted"/> once the agent is built
    /// and the run is open but before its loop runs.
    /// </summary>
    public sealed class AutonomousRunStartedEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes the instance.
        /// </summary>
        public AutonomousRunStartedEventArgs(AutonomousAgent agent, AutonomousRunInput input)
        {
            // Both are stored as given; the tool always passes the agent it built and the input it
            // opened.
            Agent = agent;
            Input = input;
        }

        /// <summary>
        /// The built agent about to run.
        /// </summary>
        public AutonomousAgent Agent { get; }

        /// <summary>
        /// The run's opened input.
        /// </summary>
        public AutonomousRunInput Input { get; }
    }
}
