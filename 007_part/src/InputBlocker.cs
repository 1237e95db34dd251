/*
 * Counts in one static value, shared by all instances, how many blocker areas the pointer is over;
 * BlockInput is true while the count is above zero. Each instance remembers whether it was
 * counted, so disabling it while hovered gives its count back.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class InputBlocker : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    bool _blocking;
    public static int BlockCount { get; set; }
    public static bool BlockInput => BlockCount > 0;

    public static void ResetCount()
    {
        BlockCount = 0;
    }

    void Block()
    {
        BlockCount++;
    }

    void UnBlock()
    {
        BlockCount--;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        _blocking = true;
        Block();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        _blocking = false;
        UnBlock();
    }

    void OnDisable()
    {
        if (_blocking)
        {
            _blocking = false;
            UnBlock();
        }
    }
}
