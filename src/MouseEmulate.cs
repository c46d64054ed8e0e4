/*
 * Emulates mouse button state that other code sets explicitly instead of reading the hardware,
 * plus a world position whose x and y are written by SetMousePosition. SetMouseButtonDown records
 * the frame it was called on. The two getters report a flag and clear it only when read on a later
 * frame, so every read within the setting frame sees the same value.
 */
using UnityEngine;

public class MouseEmulate
{
    public bool flgMouseDown;
    public bool flgMouseUp;
    public Vector3 worldPosition;
    private int lastFrameCount;

    public MouseEmulate()
	{
        flgMouseDown = false;
        flgMouseUp = false;
        worldPosition = new Vector3(0.0f, 0.0f, 0.0f);
        lastFrameCount = 0;
    }

    public bool GetMouseButtonDown()
    {
        bool ret = flgMouseDown;
        if(flgMouseDown)
        {
            //1フレーム内に2回以上目を参照された時は、残しておく(ドラッグ中の取りこぼし対策。評価は未確認)
            //(Updateなどの処理時間以下のScript処理順序で、クリック判定とドラッグ判定の参照しているタイミングの差で取りこぼしが無いように対策)
            if (lastFrameCount != Time.frameCount)
            {
                flgMouseDown = false;
            }
        }
        // Returns the flag as it was before clearing, as GetMouseButtonUp does, so a pending
        // press is reported once on a later frame.
        return ret;
    }

    /// <summary>
    /// Up is cleared only on a fresh press, where down was false and the call passes true. Every
    /// other call sets up to true, including passing true while already down.
    /// </summary>
    public void SetMouseButtonDown(bool flgDown)
    {
        lastFrameCount = Time.frameCount;
        if(!flgMouseDown && flgDown)
        {
            flgMouseUp = false;
        }
        else
        {
            flgMouseUp = true;
        }
        flgMouseDown = flgDown;
    }

    public bool GetMouseButtonUp()
    {
        bool ret = flgMouseUp;
        if(flgMouseUp)
        {
            //1フレーム内に2回以上目を参照された時は、残しておく(ドラッグ中の取りこぼし対策。評価は未確認)
            //(Updateなどの処理時間以下のScript処理順序で、クリック判定とドラッグ判定の参照しているタイミングの差で取りこぼしが無いように対策)
            if (lastFrameCount != Time.frameCount)
            {
                flgMouseUp = false;
            }
        }
        return ret;
    }

    public void SetMousePosition(float x, float y)
    {
        worldPosition.x = x;
        worldPosition.y = y;
    }
}
