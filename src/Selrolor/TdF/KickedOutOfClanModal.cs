/*
 * A modal whose only action closes it when confirm is clicked.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Selrolor.TdF
{
    public class KickedOutOfClanModal : AbstractModalController
    {
        public void OnConfirmClick()
        {
            Close();
        }
    }
}
