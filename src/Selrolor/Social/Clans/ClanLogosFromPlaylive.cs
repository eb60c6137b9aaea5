/*
 * Loads clan logo sprites by fetching image resources from Playlive and cutting each atlas whose
 * label contains the atlas name into a square grid of sprites. The sprites are kept as
 * ClanLogoInfo entries indexed from 0. Until a load has filled the list, the getters pass null or
 * -1, and each read of the Logos property shows an error popup. Callbacks registered through
 * LoadLogos are combined, all fired once when the fetch ends, and then cleared.
 */
using System;
using System.Collections.Generic;
using Selrolor.UI;
using UnityEngine;
using Zenject;

namespace Selrolor.Social.Clans
{
    public class ClanLogosFromPlaylive : IClanLogoGetter
    {
        [Inject]
        private IPopup Popup { get; set; }
        [Inject]
        private ILocalizationService LocalizationService { get; set; }
        private Action<bool> onLogosLoaded;

        private List<ClanLogoInfo> _logos = new List<ClanLogoInfo>();

        /// <summary>
        /// Every read while the list is empty shows the error popup; AreLogosReady reads the field
        /// directly so it can check without one.
        /// </summary>
        private List<ClanLogoInfo> Logos
        {
            get
            {
                if (_logos.Count == 0)
                {
                    Popup.ShowAndLogError(LocalizationService.GetTranslationByKey((int)ClanTranslationKeys.CAN_NOT_LIST_LOGOS));
                }

                return _logos;
            }
        }

        public bool AreLogosReady()
        {
            return _logos.Count > 0;
        }

        public void LoadLogos(Action<bool> _onLogosLoaded)
        {
            DebugClans.Log(DebugTopic.CACHING, "Loading logos ");
            onLogosLoaded += _onLogosLoaded;
            PlayliveCoroutineHandler.Instance.StartCoroutine(
                PlayliveCoroutineHandler.Instance.GetImageResourcesFromPlaylive(OnAtlasReceivedFromPlaylive)
                );
        }

        public void GetDefaultLogo(Action<ClanLogoInfo> _onDefaultLogoReceived)
        {
            if (_onDefaultLogoReceived != null)
                _onDefaultLogoReceived(Logos.Count > 0 ? Logos[UnityEngine.Random.Range(0, Logos.Count)] : null);
        }

        /// <summary>
        /// _logoID is used directly as the list index, matching the ids 0 to n-1 assigned in
        /// SetLogos; an id outside that range makes the List indexer throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public void GetLogo(int _logoID, Action<Sprite> _onLogoReceived)
        {
            if (_onLogoReceived != null)
                _onLogoReceived(Logos.Count > 0 ? Logos[_logoID].Logo : null);
        }

        /// <summary>
        /// -1 signals that no logos are loaded, which keeps it distinct from any real count.
        /// </summary>
        public void GetLogoCount(Action<int> _onLogoCountReceived)
        {
            if (_onLogoCountReceived != null)
                _onLogoCountReceived(Logos.Count > 0 ? Logos.Count : -1);
        }

        public void GetLogos(Action<ClanLogoInfo[]> _onLogosReceived)
        {
            if (_onLogosReceived != null)
                _onLogosReceived(Logos.Count > 0 ? Logos.ToArray() : null);
        }

        void OnAtlasReceivedFromPlaylive(List<PlayliveImageResource> _images, bool _isSuccessful)
        {
            if (!_isSuccessful)
            {
                Popup.ShowAndLogError(LocalizationService.GetTranslationByKey((int)ClanTranslationKeys.CLAN_CANNOT_GET_LOGOS));
            }
            else if (_images.Count == 0)
            {
                Popup.ShowAndLogError(LocalizationService.GetTranslationByKey((int)ClanTranslationKeys.CLAN_EMPTY_LOGOS));
            }

            // When several labels match, each one replaces the logos set by the one before it, so
            // only the last matching atlas is kept.
            foreach (var image in _images)
            {
                if (image.FileHandler.Label.Contains(ClanConstants.CLANS_SQUARE_ATLAS_NAMING_CONVENTION))
                {
                    Texture2D texture = new Texture2D(2, 2); // 2x2 reference just to override it right after with LoadImage
                    texture.LoadImage(image.Content);

                    // Grid size and element count default to 1 when the properties are missing,
                    // which gives one sprite covering the texture's full width.
                    int textureSpriteCountPerDimension = 1;

                    if (image.FileHandler.Properties.ContainsKey(ClanConstants.ATLAS_DIMENSION_KEY))
                    {
                        textureSpriteCountPerDimension = Convert.ToInt32(image.FileHandler.Properties[ClanConstants.ATLAS_DIMENSION_KEY]);
                    }

                    int spriteCount = 1;

                    if (image.FileHandler.Properties.ContainsKey(ClanConstants.ATLAS_ELEMENTS_KEY))
                    {
                        spriteCount = Convert.ToInt32(image.FileHandler.Properties[ClanConstants.ATLAS_ELEMENTS_KEY]);
                    }

                    Sprite[] sprites = new Sprite[spriteCount];
                    for (int x = 0; x < sprites.Length; x++) // For each sprite element (starting from X / LEFT MOST / BOTTOM LINE!!!!!!!
                    {
                        // Sprites are taken left to right along the bottom row first, since Unity
                        // texture rects start at the bottom-left. Cell size comes from the width
                        // alone, for example 512 / 4 = 128. With 4 per side and x = 5, row is 1
                        // and column is 1, so the rect starts at (128, 128).
                        int row = x % textureSpriteCountPerDimension;
                        int column = x / textureSpriteCountPerDimension;

                        int sizePerElement = texture.width / textureSpriteCountPerDimension;

                        sprites[x] = Sprite.Create(texture, new Rect(row * sizePerElement,
                                                                     column * sizePerElement,
                                                                     sizePerElement,
                                                                     sizePerElement),
                                                            new Vector2(0.5f, 0.5f));
                    }

                    SetLogos(sprites);
                }
            }

            // Callbacks fire even after a failure, with false. They are then cleared so a later
            // LoadLogos does not notify earlier callers again.
            if (onLogosLoaded != null)
            {
                onLogosLoaded(_isSuccessful);
                onLogosLoaded = null;
            }
        }

        /// <summary>
        /// Logo ids are the sprite indexes, so id i is sprite i of the most recently processed
        /// atlas.
        /// </summary>
        void SetLogos(Sprite[] spriteLogos)
        {
            if (_logos == null)
                _logos = new List<ClanLogoInfo>();

            _logos.Clear();
 
            for (int i = 0; i < spriteLogos.Length; i++)
            {
                _logos.Add(new ClanLogoInfo(i, spriteLogos[i]));
            }
        }
    }
}
