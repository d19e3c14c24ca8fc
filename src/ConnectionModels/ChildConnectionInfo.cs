/*
 * Extends the attach data with name, product id and serial number supplied as observables, so
 * these values can arrive after the connection itself is known rather than being fixed when the
 * object is built.
 */
using System;

namespace ConnectionModels
{
    internal class ChildConnectionInfo : AttachedDevice
    {
        private IObservable<int> _pid;
        private IObservable<string> _name;
        private IObservable<string> _serialNumber;

        public IObservable<int> PidObservable
        {
            get { return _pid; }
            set { _pid = value; }
        }

        public IObservable<string> NameObservable
        {
            get { return _name; }
            set { _name = value; }
        }

        public IObservable<string> SerialNumberObservable
        {
            get { return _serialNumber; }
            set { _serialNumber = value; }
        }

        public ChildConnectionInfo()
        {
        }
    }
}
