/*
 * Event arguments that carry one DETECTION value to subscribed handlers.
 */
using System;
using Lanvevo.AntiMalware.SDK;

namespace Lanvevo.AntiMalware.UI.Services
{
    public class RealtimeDetectionEventArgs : EventArgs
    {
        public DETECTION Detection { get; set; }
    }
}
