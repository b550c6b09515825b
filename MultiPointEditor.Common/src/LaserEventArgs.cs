/*
 * Immutable event data carrying one flag, isActive, fixed when the instance is constructed.
 */
using System;

namespace MultiPointEditor.Common
{
    public class LaserEventArgs : EventArgs
    {
        public bool isActive { get; }

        public LaserEventArgs(bool isActive)
        {
            this.isActive = isActive;
        }
    }
}
