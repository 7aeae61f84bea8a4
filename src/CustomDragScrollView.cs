using UnityEngine;

/// <summary>
/// Very simple script that can be attached to children of a scroll view in order to make scrolling by dragging them possible.
/// </summary>

[AddComponentMenu("NGUI/Interaction/Custom Drag Scroll View")]
public class CustomDragScrollView : MonoBehaviour
{
	public CustomScrollView scrollView;

	[SerializeField] [HideInInspector] CustomScrollView draggablePanel;

    Transform mTrans;
	CustomScrollView mScroll;
	bool mAutoFind = false;

	// Legacy functionality
    void OnEnable()
    {
        mTrans = transform;
        // Moves a value serialized under the old field name into scrollView.
        if (scrollView == null && draggablePanel != null)
        {
            scrollView = draggablePanel;
            draggablePanel = null;
        }

        FindScrollView();
    }


    void FindScrollView()
    {
        // Try to find the scroll view
        CustomScrollView sv = NGUITools.FindInParents<CustomScrollView>(mTrans);

        // mAutoFind marks that the scroll view comes from the nearest parent, so it is looked up
        // again here, for example after the item was moved under another scroll view.
        if (scrollView == null || (mAutoFind && scrollView != sv))
        {
            scrollView = sv;
            mAutoFind = true;
        }
        else if (scrollView == sv)
        {
            mAutoFind = true;
        }
        mScroll = scrollView;
    }

	void Start () { FindScrollView(); }

	void OnPress (bool pressed)
	{
		// Someone changed scrollView from outside, so automatic lookup stops.
		if (mAutoFind && mScroll != scrollView)
		{
			mScroll = scrollView;
			mAutoFind = false;
		}

		if (scrollView && enabled && NGUITools.GetActive(gameObject))
		{
            scrollView.Press(pressed);


			// On release the parent is searched again, in case this item was moved under another
			// scroll view while held.
			if (!pressed && mAutoFind)
			{
                scrollView = NGUITools.FindInParents<CustomScrollView>(mTrans);
				mScroll = scrollView;
			}
		}
	}

	void OnDrag (Vector2 delta) 
	{
        // A global flag blocks drags; presses and wheel scrolling still reach the scroll view.
        if (UiManager.m_bForbidScrollView)
            return;
        if (scrollView && NGUITools.GetActive(this)) 
            scrollView.Drag();
    }

   void OnScroll(float delta)
   {
        if (scrollView && NGUITools.GetActive(this))
            scrollView.Scroll(delta);
   }
}
