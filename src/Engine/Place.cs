using System;
using System.Windows;

namespace PetriNetSharp.Engine
{
    /// <summary>
    /// A place holds tokens. While the net is stopped its starting tokens are edited; while it
    /// runs, the transitions that fire move its running tokens.
    /// </summary>
    public class Place : PetriObject
    {
        public event Action StartingTokensChanged;
        public event Action RunningTokensChanged;
        public event Action MaxTokensChanged;

        private const int DEFAULT_MAX_TOKENS = 10;

        private int startingTokens;
        private int runningTokens;
        private int maxTokens;

        /// <summary>
        /// A new place starts with no tokens.
        /// </summary>
        public Place(Point location, String name, String uid) : this(location, name, uid, 0, DEFAULT_MAX_TOKENS)
        {
        }

        public Place(Point location, String name, String uid, int tokens, int maxTokens) : base(name, location, uid)
        {
            this.startingTokens = tokens;
            this.runningTokens = tokens;
            this.maxTokens = maxTokens;
        }

        public int StartingTokens
        {
            get { return this.startingTokens; }
            set
            {
                this.startingTokens = value;
                RaisePropertyChanged("StartingTokens");

                if (StartingTokensChanged != null)
                    StartingTokensChanged();
            }
        }

        public int RunningTokens
        {
            get { return this.runningTokens; }
            set
            {
                this.runningTokens = value;
                RaisePropertyChanged("RunningTokens");

                if (RunningTokensChanged != null)
                    RunningTokensChanged();
            }
        }

        public int MaxTokens
        {
            get { return this.maxTokens; }
            set
            {
                this.maxTokens = value;
                RaisePropertyChanged("MaxTokens");

                if (MaxTokensChanged != null)
                    MaxTokensChanged();
            }
        }

        /// <summary>
        /// The running tokens while the net runs, else the starting tokens.
        /// </summary>
        public int CurrentTokens
        {
            get
            {
                if (IsRunning)
                    return RunningTokens;
                else
                    return StartingTokens;
            }
        }

        /// <summary>
        /// The running tokens are set before IsRunning changes, so a listener that rebinds to
        /// RunningTokens sees the starting count at once.
        /// </summary>
        public override void Start()
        {
            ResetTokens();
            base.Start();
        }

        public void ResetTokens()
        {
            RunningTokens = StartingTokens;
        }

        /// <summary>
        /// An input place gives only what it holds.
        /// </summary>
        public Boolean CanGiveTokens(int tokens)
        {
            return RunningTokens >= tokens;
        }

        public void GiveTokens(int tokens)
        {
            RunningTokens -= tokens;
        }

        /// <summary>
        /// An output place takes only what keeps it within MaxTokens.
        /// </summary>
        public Boolean CanTakeTokens(int tokens)
        {
            return RunningTokens + tokens <= MaxTokens;
        }

        public void TakeTokens(int tokens)
        {
            RunningTokens += tokens;
        }
    }
}
