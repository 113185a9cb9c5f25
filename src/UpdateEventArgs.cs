/*
 * Event data that carries an update state and a progress value, which defaults to 0.
 */
using System;

namespace Sytazo.Updater;

internal class UpdateEventArgs : EventArgs
{
    public UpdateState State { get; private set; }

    public double Progress { get; private set; }

    public UpdateEventArgs(UpdateState state, double progress = 0)
    {
        State = state;
        Progress = progress;
    }
}
