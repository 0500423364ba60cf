using System;

namespace JaldaRel.CustomControls
{
    /// <summary>
    /// Arguments of the click event that EcClickedHandler handles.
    /// </summary>
    public class EcClickedEventArgs : EventArgs
    {
    }
}
