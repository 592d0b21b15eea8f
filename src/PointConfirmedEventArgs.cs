/*
 * Carries a point amount as event data; Points can only be set through the constructor.
 */
using System;

namespace PointManagement
{
    public class PointConfirmedEventArgs : EventArgs
    {
        public int Points { get; private set; }

        public PointConfirmedEventArgs(int points)
        {
            Points = points;
        }
    }
}
