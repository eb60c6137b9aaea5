/*
 * Keeps the tutorial currently running and derives its type from that data's static part,
 * reporting NONE when no tutorial is set. Passing null to SetCurrentTutorial clears it.
 */
using UnityEngine;
using Selrolor.Playlive.Entities;
using Selrolor.Playlive.Services;
using Selrolor.Playlive.Services.Registry;
using Selrolor.Playlive.Services.Serialization;
using Selrolor.Playlive.Services.Serialization.JSON;

namespace Tutorial
{
    public class TutorialController : Singleton<TutorialController>
    {
        public TutorialType CurrentTutorialType
        {
            get
            {
                return CurrentTutorialData != null ? CurrentTutorialData.StaticData.TutorialType : TutorialType.NONE;
            }
        }

        public TutorialData CurrentTutorialData { get; private set; }

        public void SetCurrentTutorial( TutorialData data )
        {
            CurrentTutorialData = data;
        }
    }
}
