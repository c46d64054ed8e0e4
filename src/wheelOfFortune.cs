/*
 * Runs a sixteen-segment prize wheel as a per-frame state machine, driven from Update.
 * PrepareAfterShow resets the labels, the random start angle and the arrow physics, and leaves the
 * wheel waiting. StartRotateWheel then spins the wheel through a decaying angular velocity. After
 * the spin, the segment under the arrow is read, reported to ClientWork and counted into the coin
 * display through flying coin clones. The state moves in one direction, from WheelStay to
 * WheelStopped, and only PrepareAfterShow sets it back to WheelStay.
 */
using UnityEngine;
using UnityEngine.UI;

public class wheelOfFortune : MonoBehaviour
{
    /// <summary>
    /// Segment prizes in wheel order; index i also labels the UI text object named "wheelText" + i.
    /// Sixteen entries make each segment 22.5 degrees.
    /// </summary>
    public static uint[] sWheelValues = {50, 100, 500, 10, 200, 350, 150, 700, 50, 600, 300, 100, 1000, 250, 100, 450};
    /// <summary>
    /// Seconds between payout steps in WheelWinToCredits; the step timer also starts at this value,
    /// so the first step fires on the next frame.
    /// </summary>
    private const float cTimeDelayAddMoney = 0.15f;

    private ClientWork clientWork;

    /// <summary>
    /// States advance in declaration order; WheelStopped is terminal until PrepareAfterShow sets
    /// WheelStay again.
    /// </summary>
    private enum eWheelState
    {
        WheelStay = 0,
        WheelRotate,
        WheelPrepareShowWin,
        WheelShowWin,
        WheelPrepareWinToCredits,
        WheelWinToCredits,
        WheelAfterWinToCredits,

        WheelStopped,
    };
    private eWheelState wheelState;
    private const float cMinRotateTime = 10;
    private const float cMaxRotateTime = 15;
    private const float cMaxAngularVelocity = 250;

    private float timeWait;
    private uint nowWinMoney;
    private uint nowAllMoney;
    private uint addMoney;
    private float timeBetweenAddMoney;

    /// <summary>
    /// Degrees per segment, 360 / 16 = 22.5.
    /// </summary>
    private static float onePartDiv = 360.0f / sWheelValues.Length;
    /// <summary>
    /// Spin duration in seconds; StartRotateWheel sets it again before every spin.
    /// </summary>
    private float rotateTime = 3;
    private float currRotateTime = 3;
    private float lastArrowSoundPlayTime;
    private float lastDirection = 1;

    GameObject arrow;
    /// <summary>
    /// Arrow angle at the last frame it moved more than one degree; frame-to-frame jitter below
    /// that is ignored.
    /// </summary>
    private float lastAngle;


    void Awake()
    {
        // Same 11 degree offset that PrepareAfterShow adds to its random start angle.
        transform.rotation = Quaternion.Euler(0, 0, 11);
    }

    // Use this for initialization
    void Start()
    {
        clientWork = GameObject.Find("scripts").GetComponent<ClientWork>();
        GameObject.Find("WheelWinText").GetComponent<Animator>().enabled = false;
        arrow = GameObject.Find("Arrow");
    }
    public void PrepareAfterShow()
    {
        var obj = GameObject.Find("PushToRotatateWheelText");
        if(null != obj)
            obj.GetComponent<Text>().enabled = true;

        obj = GameObject.Find("WheelWinText");
        if(null != obj)
        {
            obj.GetComponent<Text>().enabled = false;
            obj.transform.localScale = new Vector3(1,1,1);
            obj.GetComponent<Animator>().enabled = false;
        }
        for(int i = 0; i < sWheelValues.Length; ++i)
        {
            obj = GameObject.Find("wheelText" + i);
            if(null == obj)
                continue;
            obj.GetComponent<Text>().text = sWheelValues[i] + "";
        }
       
        // The integer overload of Random.Range excludes its maximum, so this picks segment steps 0
        // through 14, each 22.5 degrees, plus the 11 degree offset.
        transform.rotation = Quaternion.Euler(0, 0, Random.Range(0, sWheelValues.Length-1) * (360.0f / sWheelValues.Length) + 11);
        rotateTime = cMinRotateTime;
        SetWheelCoinsText(clientWork.user.CoinsNum);
        lastArrowSoundPlayTime = 0;
        // The arrow must be non-kinematic to swing against the pegs; the end of a spin makes it
        // kinematic and puts it to sleep, so it is woken here.
        arrow.GetComponent<Rigidbody2D>().angularVelocity = 0;
        arrow.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
        arrow.GetComponent<Rigidbody2D>().isKinematic = false;
        arrow.GetComponent<Rigidbody2D>().WakeUp();

        wheelState = eWheelState.WheelStay;
    }
    /// <summary>
    /// Maps the wheel angle to an index into sWheelValues, or -1. Example: z = 100 gives id 4 (100
    /// / 22.5 = 4.44), 10 degrees into the segment, so no adjustment, and (4 + 12) % 16 = 0 gives
    /// 50.
    /// </summary>
    int GetCurrDivID()
    {
        int id = (int)(transform.eulerAngles.z / (360.0f / (float)sWheelValues.Length));
        float diff = Mathf.Abs(transform.eulerAngles.z - id * (360.0f / (float)sWheelValues.Length));
        if(id < 0) id = -id;
        // Within 2.5 degrees of a segment boundary the arrow angle decides the result. Example: z
        // = 91 gives id 4 and diff 1; an arrow at 10 degrees is under 357.5, so id becomes 3, then
        // (3 + 12) % 16 = 15 gives 450.
        if(diff < 2.5f)
        {
            float angle = arrow.transform.eulerAngles.z;
            if(angle < 0)
            {
                if(angle < 360.0f) angle -= 360.0f * (int)(angle / 360);
                angle = 360.0f + angle;
            }
            else if(angle > 360)
            {
                angle -= angle - 360.0f * (int)(angle / 360);
            }
            if(angle < 360.0f - 2.5f)
            {
                if(id == 0)
                    id = sWheelValues.Length - 1;
                else
                    id -= 1;    
            }
        }
        if(id >= sWheelValues.Length || id < 0)
            return -1;
        // A constant offset of 12 segments aligns the wheel's zero angle with the arrow's position
        // in sWheelValues order.
        id = (id + 12) % sWheelValues.Length;
        return id;
    }
    /// <summary>
    /// Returns 0 rather than failing when GetCurrDivID yields -1.
    /// </summary>
    uint GetCurrentWheelWin()
    {
        int id = GetCurrDivID();
        if(id >= 0 && id < sWheelValues.Length)
        {
            return sWheelValues[id];
        }
        return 0;
    }
    void SetWinTextFromCurrWheelDiv(uint win)
    {
        var obj = GameObject.Find("WheelWinText");
        if(null != obj)
            obj.GetComponent<Text>().text = win + "";
    }
    void SetWheelCoinsText(uint coinsNum)
    {
        var obj = GameObject.Find("wheelCoinsText");
        if(null != obj)
            obj.GetComponent<Text>().text = "" + coinsNum;
    }
    /// <summary>
    /// Does nothing unless all five named objects exist. The clone starts at the wheel's centre and
    /// is aimed at the x of the coin image and the y of the coins panel. It carries the running
    /// coin total that it is given.
    /// </summary>
    void CreateFlyCoin(uint coinsNum)
    {
        var wheelObj = GameObject.Find("Wheel");
        var toPos = GameObject.Find("wheelCoinsPanel");
        var animationTarget = GameObject.Find("wheelCoinImage");
        var oldCoin = GameObject.Find("wheelCoin");
        var wheelOfFortune = GameObject.Find("wheelOfFortune");
        if(null != wheelOfFortune)
        {
            if(null != oldCoin && null != toPos && null != wheelObj && null != animationTarget)
            {
                var newObj = Instantiate(oldCoin);
                newObj.transform.SetParent(oldCoin.transform.parent);
                newObj.transform.position = wheelObj.transform.position;
                newObj.GetComponent<Image>().enabled = true;
                newObj.GetComponent<RectTransform>().sizeDelta = oldCoin.GetComponent<RectTransform>().sizeDelta;
                newObj.GetComponent<RectTransform>().localScale = oldCoin.GetComponent<RectTransform>().localScale;
                newObj.GetComponent<wheelCoinFly>().enabled = true;
                newObj.GetComponent<wheelCoinFly>().coinsAfterFly = coinsNum;
                newObj.GetComponent<wheelCoinFly>().targetPos.Set(animationTarget.transform.position.x, toPos.transform.position.y, newObj.transform.position.z);
                newObj.GetComponent<wheelCoinFly>().SetTimeFlyToTarget(0.5f);
            }
        }
    }
    // Update is called once per frame
    void Update()
    {
        switch(wheelState)
        {
            case eWheelState.WheelStay:
            {

            }break;
            case eWheelState.WheelRotate:
            {
                // t = currRotateTime / rotateTime runs from 0 to 1. The speed 250 * 2^(1 - 10t) is
                // 500 deg/s at t = 0, about 15.6 at t = 0.5 and about 0.5 just before t = 1, so
                // the spin eases out without a visible jump to zero.
                currRotateTime += Time.deltaTime;
                if(currRotateTime < rotateTime)
                {
                    float t = currRotateTime / rotateTime;
                    float f = Mathf.Pow(2.0f, -10.0f * (t / 1.0f) + 1);
                    float newVelocity = f * cMaxAngularVelocity;
                    GetComponent<Rigidbody2D>().angularVelocity = newVelocity;
                }
                else
                {
                    // The wheel and the arrow are both frozen and made kinematic so that neither
                    // drifts after the result is read. Leftover arrow momentum could otherwise
                    // change the segment later read in WheelPrepareWinToCredits.
                    GetComponent<HingeJoint2D>().useMotor = false;
                    GetComponent<Rigidbody2D>().angularVelocity = 0;
                    GetComponent<Rigidbody2D>().velocity = Vector2.zero;
                    GetComponent<Rigidbody2D>().isKinematic = true;
                    GetComponent<Rigidbody2D>().Sleep();

                    arrow.GetComponent<Rigidbody2D>().angularVelocity = 0;
                    arrow.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
                    arrow.GetComponent<Rigidbody2D>().isKinematic = true;
                    arrow.GetComponent<Rigidbody2D>().Sleep();
                    wheelState = eWheelState.WheelPrepareShowWin;
                }
                // Runs on every frame of the spin, so the win text follows whichever segment is
                // currently under the arrow.
                SetWinTextFromCurrWheelDiv(GetCurrentWheelWin());
            }break;
            case eWheelState.WheelPrepareShowWin:
            {
                timeWait = 0;
                GameObject.Find("WheelWinText").GetComponent<Animator>().enabled = true;
                var obj = GameObject.Find("sfx");
                if(null != obj)
                {
                    obj.GetComponent<AudioSource>().PlayOneShot(obj.GetComponent<sounds>().wheelWin);
                }
                wheelState = eWheelState.WheelShowWin;
            }break;
            case eWheelState.WheelShowWin:
            {
                timeWait += Time.deltaTime;
                if(timeWait >= 2.0f)
                {
                    wheelState = eWheelState.WheelPrepareWinToCredits;
                }
            }break;
            case eWheelState.WheelPrepareWinToCredits:
            {
                // The win is read once, sent to the server once, and the coin text is held at the
                // old balance while the payout counts up.
                nowWinMoney = GetCurrentWheelWin();
                addMoney = 1;
                timeBetweenAddMoney = cTimeDelayAddMoney;
                nowAllMoney = clientWork.user.CoinsNum + nowWinMoney;
                clientWork.SendRotateWheelWin(nowWinMoney);
                SetWinTextFromCurrWheelDiv(nowWinMoney);
                SetWheelCoinsText(nowAllMoney - nowWinMoney);
                wheelState = eWheelState.WheelWinToCredits;
            }break;
            case eWheelState.WheelWinToCredits:
            {
                // Each step removes a growing amount: 1, 2, 3 and so on. Example: a win of 10 goes
                // 10 to 9 to 7 to 4; then 4 > 4 fails, so the last coin carries the full total
                // after four steps.
                timeBetweenAddMoney += Time.deltaTime;
                if(timeBetweenAddMoney >= cTimeDelayAddMoney)
                {
                    timeBetweenAddMoney = 0;
                    if(nowWinMoney > addMoney)
                    {
                        nowWinMoney -= addMoney;
                        addMoney += 1;
                        CreateFlyCoin(nowAllMoney - nowWinMoney);
                    }
                    else
                    {
                        // A win of 0 spawns no coin, so the balance text is set directly instead.
                        if(nowWinMoney > 0)
                            CreateFlyCoin(nowAllMoney);
                        else
                            SetWheelCoinsText(nowAllMoney);

                        GameObject.Find("WheelWinText").GetComponent<Animator>().enabled = false;
                        GameObject.Find("WheelWinText").transform.localScale = new Vector3(1, 1, 1);
                        nowWinMoney = 0;
                        timeWait = 0;
                        wheelState = eWheelState.WheelAfterWinToCredits;
                    }
                    SetWinTextFromCurrWheelDiv(nowWinMoney);
                }
            }break;
            case eWheelState.WheelAfterWinToCredits:
            {
                timeWait += Time.deltaTime;
                if(timeWait > 2.0f)
                {
                    var obj = GameObject.Find("mainMenuScript");
                    if(null != obj)
                    {
                        obj.GetComponent<mainMenuScript>().HideWheelOfFortune();
                    }
                    wheelState = eWheelState.WheelStopped;
                }

            }break;
            case eWheelState.WheelStopped:
            {
            }break;
        } 
        // The arrow click plays only when the arrow's movement changes from swinging back to
        // swinging forward, which gives one click per peg rather than one per frame.
        if(wheelState == eWheelState.WheelRotate)
        {
            {
                float direction = 1.0f;
                float diffAngle = arrow.transform.eulerAngles.z - lastAngle;
                if(Mathf.Abs(diffAngle) > 1)
                {
                    if(diffAngle > 0) direction = 1; else if(diffAngle <= 0) direction = -1;
                    if(direction != lastDirection)
                    {
                        lastDirection = direction;
                        if(direction > 0)
                        {
                            var obj = GameObject.Find("sfx");
                            if(null != obj)
                            {
                                obj.GetComponent<AudioSource>().PlayOneShot(obj.GetComponent<sounds>().arrow);
                            }
                        }
                
                    }
                    lastArrowSoundPlayTime = Time.realtimeSinceStartup;
                    lastAngle = arrow.transform.eulerAngles.z;
                }
            }
        }
    }
    /// <summary>
    /// Ignored unless the wheel is waiting, so repeated presses during a spin or payout do nothing.
    /// </summary>
    public void StartRotateWheel()
    {
        if(wheelState == eWheelState.WheelStay)
        {
            uint minValue = uint.MaxValue;
            for(int i = 0; i < wheelOfFortune.sWheelValues.Length; ++i)
            {
                if(minValue > wheelOfFortune.sWheelValues[i])
                    minValue = wheelOfFortune.sWheelValues[i];
            }
            arrow.GetComponent<Rigidbody2D>().isKinematic = false;
            // The minimum over the table, 10 here, is what gets saved at spin start; it stays at
            // uint.MaxValue only if the table is empty.
            if(minValue < uint.MaxValue)
            {
                GameObject scripts = GameObject.Find("scripts"); 
                if(null != scripts)
                {
                    scripts.GetComponent<ClientWork>().SaveWheelRotateAfterStart(minValue);
                }
            }

            // The float overload includes both ends, so a spin lasts 20 to 25 seconds.
            rotateTime = cMinRotateTime + Random.Range(cMinRotateTime, cMaxRotateTime);
            
            currRotateTime = 0;
            wheelState = eWheelState.WheelRotate;
            var gameObject = GameObject.Find("PushToRotatateWheelText");
            if(null != gameObject)
                gameObject.GetComponent<Text>().enabled = false;
            gameObject = GameObject.Find("WheelWinText");
            if(null != gameObject)
            {
                gameObject.GetComponent<Text>().enabled = true;
                SetWinTextFromCurrWheelDiv(GetCurrentWheelWin());
            }
        }
    }
}
