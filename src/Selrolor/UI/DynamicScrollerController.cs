using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Selrolor.UI
{
    /// <summary>
    /// A list that fills itself page by page from a data provider: the first page on Init, the next
    /// one when the view nears the end of the list, until a page comes back short. Reversed lists
    /// grow from the bottom.
    /// </summary>
    public class DynamicScrollerController : MonoBehaviour
    {
        [SerializeField] private BScrollElementView elementPrefab;
        [SerializeField] private RectTransform content;
        [SerializeField] private ScrollRect scrollRect;
        [SerializeField] private int pageSize = 20;
        // How near the end (0 to 1 of the scroll) the view must be to ask for the next page.
        [SerializeField] private float loadThreshold = 0.1f;

        [Inject] private DiContainer container;

        private IServiceListDataProvider provider;
        private bool reversed;
        private bool loading;
        private bool allLoaded;
        private int requestId;
        private readonly List<BScrollElementView> elements = new List<BScrollElementView>();

        public int ElementCount
        {
            get { return elements.Count; }
        }

        public void Init(IServiceListDataProvider _provider, bool _reversed)
        {
            Reset();
            provider = _provider;
            reversed = _reversed;
            LoadNextPage();
        }

        /// <summary>
        /// Removes every row and forgets the provider; an answer still on its way is dropped.
        /// </summary>
        public void Reset()
        {
            foreach (BScrollElementView element in elements)
            {
                if (element != null)
                {
                    Destroy(element.gameObject);
                }
            }
            elements.Clear();
            provider = null;
            loading = false;
            allLoaded = false;
            requestId++;
        }

        void Update()
        {
            if (provider == null || loading || allLoaded || scrollRect == null)
            {
                return;
            }
            float y = scrollRect.normalizedPosition.y;
            if (reversed ? y >= 1f - loadThreshold : y <= loadThreshold)
            {
                LoadNextPage();
            }
        }

        private void LoadNextPage()
        {
            if (provider == null)
            {
                return;
            }
            loading = true;
            int request = requestId;
            provider.GetSomeElements(pageSize, elements.Count, list =>
            {
                if (request != requestId)
                {
                    return;
                }
                loading = false;
                if (list == null)
                {
                    allLoaded = true;
                    return;
                }
                foreach (IGetNumber data in list)
                {
                    AddElement(data);
                }
                allLoaded = list.Count < pageSize;
            });
        }

        private void AddElement(IGetNumber data)
        {
            BScrollElementView element = Instantiate(elementPrefab, content, false);
            if (container != null)
            {
                container.Inject(element);
            }
            if (reversed)
            {
                element.transform.SetAsFirstSibling();
            }
            element.SetData(data);
            elements.Add(element);
        }
    }
}
