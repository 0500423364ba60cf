/*
 * Declares the handler signature for events carrying EcClickedEventArgs.
 */
using System;

namespace JaldaRel.CustomControls
{
    public delegate void EcClickedHandler(Object sender, EcClickedEventArgs e);
}
