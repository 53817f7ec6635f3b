using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace com.pelvania.blackboard.code
{
    /// <summary>
    /// Controls the size of the panel containing the various main-menu options. Makes sure they all fit.
    /// </summary>
    public class ToPanelHandler : MonoBehaviour
    {
        private readonly float spacing = 150f;
        private readonly float widthMult = 1f;
        private readonly float heightMult = 1.2f;

        // cached
        private Transform container;
        private RectTransform rt;
        private int childCount;

        // defaults
        private float startWidth;
        private float startHeight;
        private float wMargin;
        private float hMargin;

        // events
        [HideInInspector]
        public UnityEvent onToPanelInitialized = new UnityEvent();

        IEnumerator Start()
        {
            container = transform.GetChild(0);
            rt = GetComponent<RectTransform>();
            // Waiting one frame lets the layout settle, so the parent and container rects hold
            // their final sizes before the margins are read.
            yield return null;
            Initialize();
        }

        void Update()
        {
            // The count includes every descendant, not just direct children, so changes nested
            // inside an option also trigger a resize.
            int newCount = ChildrenCount();

            if (newCount != childCount)
            {
                ResizeContainer();
                // The count is stored only after resizing, so a change is handled once per frame
                // in which it appears.
                childCount = newCount;
            }
        }

        /// <summary>
        /// Automation Tool: Manually uses the hierarchy to resize container of (menu) selection buttons.
        /// </summary>
        /// <param name="_parent">Parent of the selection buttons.</param>
        public void ResizeHierarchyWidth(Transform _parent)
        {
            // get max width of dropcontainer
            float maxWidth = 0;
            // The widest minimum width among all fitters becomes the shared width, so every button
            // ends up at least as wide as the widest one needs.
            foreach (DropSizeFitter selection in _parent.GetComponentsInChildren<DropSizeFitter>())
            {
                if (selection.MinWidth > maxWidth)
                    maxWidth = selection.MinWidth;
            }

            // go recursively through the buttons and resize them
            _parent.GetComponentInChildren<DropSizeFitter>().RecursiveChildResize(maxWidth);
            // Wider buttons can now overlap, so the options are spaced again and the panel
            // refitted.
            ResizeContainer();
            
        }

        /// <summary>
        /// Sets the panel to the size of its parent, records the margins around the container child object,
        /// and fits the panel to any options already there.
        /// </summary>
        private void Initialize()
        {
            // get defaults
            startWidth = transform.parent.GetComponent<RectTransform>().rect.width;
            startHeight = transform.parent.GetComponent<RectTransform>().rect.height;
            // The panel starts at its parent's size, and that size becomes the floor it is never
            // shrunk below.
            rt.sizeDelta = new Vector2(startWidth, startHeight);

            // get margins
            wMargin = startWidth - container.GetComponent<RectTransform>().rect.width;
            // The margins are the gap between panel and container. For example, a 1000 wide panel
            // with an 800 wide container gives wMargin 200.
            hMargin = startHeight - container.GetComponent<RectTransform>().rect.height;
            ResizeContainer();

            onToPanelInitialized.Invoke();
        }


        /// <summary>
        /// Get the number of descendants that the container of this panel contains.
        /// Expects the first child of the panel to be the container.
        /// GetComponentsInChildren returns the container object as well. Hence the minus 1.
        /// </summary>
        private int ChildrenCount()
        {
            // A container with no descendants gives 0.
            return container.GetComponentsInChildren<Transform>().Length - 1;
        }


        /// <summary>
        /// Spaces out the children of the container and resizes the panel so they all fit.
        /// </summary>
        private void ResizeContainer()
        {
            // cache locals
            float maxWidth, maxHeight;
            maxWidth = maxHeight = 0;
            float childPosX, childPosY;

            // Step 1: create lists
            var list = new List<RectTransform>();
            // Only direct children are options; their descendants are left to the options
            // themselves.
            foreach (Transform child in container)
            {
                list.Add(child.GetComponent<RectTransform>());
            }

            // Step 2: sort list by position x
            list.Sort(delegate (RectTransform pair1, RectTransform pair2)
            {
                // Sorting by x lets each option be checked only against its left neighbour.
                return pair1.anchoredPosition.x.CompareTo(pair2.anchoredPosition.x);
            });

            // Step 3: move children that are too close to each other
            for (int i = 1; i < list.Count; i++)
            {
                // if child is too close to preceding sibling, move
                if ((list[i - 1].anchoredPosition.x + list[i - 1].rect.width + spacing) > list[i].anchoredPosition.x)
                {
                    // Each shift can push the next option further right, so the pass runs left to
                    // right. With x 0, width 300 and spacing 150, the next option moves to at
                    // least 450.
                    list[i].anchoredPosition = new Vector2(list[i-1].anchoredPosition.x + list[i - 1].rect.width + spacing, list[i].anchoredPosition.y);
                }
            }

            // Step 4: resize container
            foreach (Transform child in container)
            {
                // get max width
                childPosX = child.GetComponent<RectTransform>().anchoredPosition.x;
                // The right edge is x plus width.
                if (maxWidth < childPosX + child.GetComponent<RectTransform>().rect.width * widthMult)
                    maxWidth = childPosX + child.GetComponent<RectTransform>().rect.width * widthMult;

                // get max height
                childPosY = Mathf.Abs(child.GetComponent<RectTransform>().anchoredPosition.y);
                // The y position is taken as a distance, so options placed below the anchor with
                // negative y still count. Each option needs a child named "container".
                if (maxHeight < childPosY + (child.Find("container")).GetComponent<RectTransform>().rect.height * heightMult)
                    maxHeight = childPosY + (child.Find("container")).GetComponent<RectTransform>().rect.height * heightMult;
            }

            // add margins
            maxWidth += wMargin;
            maxHeight += hMargin;

            // check minimal size
            if (maxWidth < startWidth)
                maxWidth = startWidth;
            if (maxHeight < startHeight)
                maxHeight = startHeight;

            // The size never drops below the start size from Initialize.
            rt.sizeDelta = new Vector2(maxWidth, maxHeight);
        }

        private void OnDestroy()
        {
            onToPanelInitialized.RemoveAllListeners();
        }
    }
}
