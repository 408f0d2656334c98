using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace TorleLix.Common
{
    /// <summary>
    ///     Base class for objects that support change notifications.
    /// </summary>
    public abstract class Trackable : BaseClass, INotifyPropertyChanged
    {
        /// <summary>
        /// By the INotifyPropertyChanged convention, an empty name means all properties changed.
        /// </summary>
        public const string AnyProperty = "";

        /// <summary>
        ///     Protected constructor taking the class name.
        /// </summary>
        /// <param name="name">Class name for logging</param>
        protected Trackable(string name) : base(name) { }

        /// <summary>
        ///     Determines whether this is a simulated copy.
        /// </summary>
        public bool IsSimulation { get; set; }

        /// <inheritdoc />
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        ///     Makes a shallow clone suitable for simulations (no event handlers, marked as simulation).
        /// </summary>
        public Trackable Clone()
        {
            // MemberwiseClone is shallow, so reference-type fields still point to the same objects
            // as in the original.
            var clone = (Trackable)MemberwiseClone();
            // Clearing the event on the clone leaves the original's subscribers attached.
            clone.PropertyChanged = null; // Avoid notifying on the clone
            clone.IsSimulation = true;
            return clone;
        }

        /// <summary>
        ///     Invokes the <see cref="PropertyChanged"/> event unless in simulation mode.
        /// </summary>
        public virtual void NotifyPropertyChanged(string propertyName)
        {
            // Simulation copies never raise PropertyChanged.
            if (!IsSimulation && PropertyChanged is { } handler)
            {
                var eventArgs = new PropertyChangedEventArgs(propertyName);
                BaseProgram.InvokeEvent(handler, this, eventArgs);
            }
        }

        /// <summary>
        ///     Sets the field value and raises change notification if the value changed.
        /// </summary>
        public void SetTrackedField<T>(ref T field, T value, [CallerMemberName] string propertyName = null!)
        {
            // An equal value causes neither an assignment nor an event.
            // EqualityComparer<T>.Default decides equality.
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }
            field = value;
            // Callers that pass an explicit name, as Toilet does with "Toilet", get that name in
            // the event instead of the property's own name.
            NotifyPropertyChanged(propertyName ?? AnyProperty);
        }
    }
}
