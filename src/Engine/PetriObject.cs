using System;
using System.ComponentModel;
using System.Windows;

namespace PetriNetSharp.Engine
{
    /// <summary>
    /// The base of Place and Transition: a named object at a location on the canvas, known by its
    /// UID. Two objects with the same UID are equal, even when they are different instances.
    /// </summary>
    public abstract class PetriObject : Iinvalidatable, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public event Action NameChanged;
        public event Action IsRunningChanged;
        public event Action Invalidated;

        private String name;
        private Point location;
        private String uid;
        private bool isRunning;

        public PetriObject(String name, Point location, String uid)
        {
            this.name = name;
            this.location = location;
            this.uid = uid;
            this.isRunning = false;
        }

        /// <summary>
        /// PropertyChanged is raised before NameChanged, so bindings are updated before the plain
        /// event handlers run.
        /// </summary>
        public String Name
        {
            get { return this.name; }
            set
            {
                this.name = value;
                RaisePropertyChanged("Name");

                if (NameChanged != null)
                    NameChanged();
            }
        }

        /// <summary>
        /// The centre of the object on the canvas.
        /// </summary>
        public Point Location
        {
            get { return this.location; }
            set
            {
                this.location = value;
                RaisePropertyChanged("Location");
            }
        }

        public String UID { get { return this.uid; } }

        public bool IsRunning
        {
            get { return this.isRunning; }
            private set
            {
                this.isRunning = value;
                RaisePropertyChanged("IsRunning");

                if (IsRunningChanged != null)
                    IsRunningChanged();
            }
        }

        public virtual void Start()
        {
            IsRunning = true;
        }

        public virtual void Stop()
        {
            IsRunning = false;
        }

        /// <summary>
        /// Tells every listener that this object is deleted: its controller and the arcs joined
        /// to it.
        /// </summary>
        public void Invalidate()
        {
            if (Invalidated != null)
                Invalidated();
        }

        protected void RaisePropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public override bool Equals(object obj)
        {
            PetriObject other = obj as PetriObject;
            return other != null && this.uid.Equals(other.uid);
        }

        public override int GetHashCode()
        {
            return this.uid.GetHashCode();
        }
    }
}
