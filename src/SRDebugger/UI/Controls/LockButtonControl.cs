/*
 * Declares a callback that receives the entered digits and a cancel flag.
 */
namespace SRDebugger.UI.Controls
{
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;

    using Selrolor.Playlive.Services;
        
        public delegate void PinEntryControlCallback(IList<int> result, bool didCancel);
}
