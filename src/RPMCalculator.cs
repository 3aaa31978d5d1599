/*
 * Editor tool that estimates a weapon's fire rate from one assigned bolt or slide component, and
 * that also solves for settings matching a target rate. Calculate reads the component's forward
 * and rear Z and its speeds through TryReadFields and checks them. It then steps a fixed-timestep
 * simulation: the rearward stroke moves at constant speed, and the forward stroke accelerates
 * toward the forward speed at SpringStiffness per second. The two times are summed into a cycle
 * time and RPM. ReverseCalculate splits the desired cycle by a percentage, derives the rearward
 * speed directly, and finds the spring stiffness by bisection over the same forward simulation.
 * Both write their results to the public fields and log them.
 */
using FistVR;
using UnityEngine;

public class RPMCalculator : MonoBehaviour
{
    [Header("Assign only one bugee here")]
    public ClosedBolt ClosedBolt;

    public OpenBoltReceiverBolt OpenBolt;

    public HandgunSlide HandgunSlide;

    [Header("Forward Calculator - Results")]
    public float Result_RPM;
    public float Result_CycleTimeMS;
    public float Result_RearwardTimeMS;
    public float Result_ForwardTimeMS;

    [Header("Reverse Calculator - Results")]
    public float Reverse_Result_SpeedForward;
    public float Reverse_Result_SpeedRearward;
    public float Reverse_Result_SpringStiffness;

    private float m_zForward;
    private float m_zRear;
    /// <summary>
    /// These cached values are filled by TryReadFields, which both entry points call first.
    /// </summary>
    private float m_speedRearward;
    private float m_speedForward;
    private float m_springStiffness;

    [Header("Simulation Settings (Don't touch this bugee unless you know how physics in Unity works)")]
    public float SimStepSize = 0.0005f;

    public int MaxSimSteps = 100000;

    [Header("Reverse Calculator - Inputs")]
    [Tooltip("The RPM you want the weapon to fire at.")]
    public float Reverse_DesiredRPM = 600f;

    [Tooltip("What percentage of the cycle the bolt spends travelling rearward. Remainder is the forward (spring) stroke. Typical range: 20 to 50.")]
    [Range(1f, 99f)]
    public float Reverse_RearwardSplitPercent = 35f;

    [Tooltip("The maximum forward speed the spring drives the bolt toward. Pin this to a value that feels right for the weapon, the script will solve SpringStiffness to match.")]
    public float Reverse_DesiredSpeedForward = 10f;

    [ContextMenu("Calculate RPM")]
    public void Calculate()
    {
        if (!TryReadFields()) return;
        if (!ValidateFields()) return;

        float rearwardTime;
        // SimulateRearward logs its own error, so this only returns.
        if (!SimulateRearward(m_speedRearward, out rearwardTime)) return;

        float forwardTime;
        if (!SimulateForward(m_speedForward, m_springStiffness, out forwardTime))
        {
            Debug.LogError("[RPMCalculator] Hit max steps on forward stroke."); return;
        }

        float cycleTime = rearwardTime + forwardTime;

        Result_RearwardTimeMS = rearwardTime * 1000f;
        Result_ForwardTimeMS = forwardTime * 1000f;
        Result_CycleTimeMS = cycleTime * 1000f;
        // For example, a cycle of 0.1 seconds gives 600 RPM.
        Result_RPM = 60f / cycleTime;

        Debug.Log($"[RPMCalculator] RPM: {Result_RPM:F0} | Cycle: {Result_CycleTimeMS:F2}ms | Rearward: {Result_RearwardTimeMS:F2}ms | Forward: {Result_ForwardTimeMS:F2}ms");
    }

    [ContextMenu("Reverse Calculate this evil bugee ")]
    public void ReverseCalculate()
    {
        if (!TryReadFields()) return;

        if (Reverse_DesiredRPM <= 0f)
        {
            Debug.LogError("[RPMCalculator] Reverse_DesiredRPM must be greater than 0.");
            return;
        }

        if (Reverse_DesiredSpeedForward <= 0f)
        {
            Debug.LogError("[RPMCalculator] Reverse_DesiredSpeedForward must be greater than 0.");
            return;
        }

        if (Mathf.Approximately(m_zForward, m_zRear))
        {
            Debug.LogError("[RPMCalculator] Forward and Rear positions are the same. No travel distance to simulate.");
            return;
        }

        // For example, 600 RPM gives a 0.1 s cycle; a 35 percent split makes that 0.035 s rearward
        // and 0.065 s forward.
        float cycleTime = 60f / Reverse_DesiredRPM;

        float rearwardTime = cycleTime * (Reverse_RearwardSplitPercent / 100f);
        float forwardTime = cycleTime * (1f - Reverse_RearwardSplitPercent / 100f);

        // A travel of 0.05 covered in 0.035 s gives a rearward speed of about -1.4286, negative to
        // match the sign ValidateFields requires.
        float travelDistance = Mathf.Abs(m_zForward - m_zRear);

        // Rearward speed is the constant speed that covers the travel in the rearward time, negated.
        float speedRearward = -(travelDistance / rearwardTime);

        // SpringStiffness is solved numerically because Speed_Forward is a fixed cap in this simulation,
        // not a value derived from travel that stiffness can shape meaningfully.
        float springStiffness;
        if (!SolveSpringStiffness(forwardTime, Reverse_DesiredSpeedForward, out springStiffness))
        {
            Debug.LogError("[RPMCalculator] Could not solve SpringStiffness. Try increasing Reverse_DesiredSpeedForward or lowering Reverse_DesiredRPM — the bolt may not be physically able to cross the travel distance in the time available.");
            return;
        }

        Reverse_Result_SpeedRearward = speedRearward;
        // The forward speed is an input, not a solved value, so it is echoed back unchanged.
        Reverse_Result_SpeedForward = Reverse_DesiredSpeedForward;
        Reverse_Result_SpringStiffness = springStiffness;

        Debug.Log($"[RPMCalculator] Reverse Result for {Reverse_DesiredRPM:F0} RPM: | Speed_Rearward: {speedRearward:F4} | Speed_Forward: {Reverse_DesiredSpeedForward:F4} | SpringStiffness: {springStiffness:F4}");
    }

    private bool SolveSpringStiffness(float targetForwardTime, float speedForward, out float result)
    {
        result = 0f;

        // This is the lower bound on forward time: even an unlimited stiffness cannot beat
        // constant motion at the forward speed. For example, a travel of 0.05 at speed 10 needs at
        // least 0.005 s.
        float idealTime = Mathf.Abs(m_zForward - m_zRear) / speedForward;
        if (targetForwardTime < idealTime)
        {
            // Target is faster than clipping across the full travel at max speed — no stiffness can achieve this.
            return false;
        }

        // Bisection over 0.001..10000; 64 halvings shrink the interval far below float precision,
        // so the result is the limit of the bracket, checked below to reach the target.
        float low = 0.001f;
        float high = 10000f;

        for (int i = 0; i < 64; i++)
        {
            float mid = (low + high) * 0.5f;
            float simTime;
            // The return value is ignored; a run that hits the step limit reports float.MaxValue,
            // which counts as too slow and moves low upward.
            SimulateForward(speedForward, mid, out simTime);

            // Higher stiffness means faster forward time, so if the simulated time is too slow, go higher.
            if (simTime > targetForwardTime)
            {
                low = mid;
            }
            else
            {
                high = mid;
            }
        }

        // High only ever holds a stiffness fast enough, or the bracket's top when none was found.
        float highTime;
        // Only high is checked, since low may still be too slow; if even the bracket's top misses
        // the target, no stiffness in range works.
        SimulateForward(speedForward, high, out highTime);
        if (highTime > targetForwardTime) return false;

        // The midpoint of the final bracket is returned, which after 64 halvings is effectively
        // equal to both ends.
        result = (low + high) * 0.5f;
        return true;
    }

    private bool SimulateRearward(float speedRearward, out float rearwardTime)
    {
        rearwardTime = 0f;
        // The stroke runs from forward Z down to rear Z, adding the negative speed each step.
        float z = m_zForward;
        int steps = 0;

        while (z > m_zRear && steps < MaxSimSteps)
        {
            z += speedRearward * SimStepSize;
            // Clamping stops the last step from overshooting, but that step still adds a full
            // SimStepSize, so times round up to whole steps.
            z = Mathf.Max(z, m_zRear);
            rearwardTime += SimStepSize;
            steps++;
        }

        if (steps >= MaxSimSteps)
        {
            Debug.LogError("[RPMCalculator] Hit max steps on rearward stroke."); return false;
        }
        return true;
    }

    private bool SimulateForward(float speedForward, float springStiffness, out float forwardTime)
    {
        forwardTime = 0f;
        float z = m_zRear;
        float currentSpeed = 0f;
        int steps = 0;

        while (z < m_zForward && steps < MaxSimSteps)
        {
            // The speed rises by stiffness times step size each step; for example, stiffness 100
            // and step 0.0005 add 0.05 per step, reaching speed 10 after 200 steps, or 0.1 s.
            currentSpeed = Mathf.MoveTowards(currentSpeed, speedForward, SimStepSize * springStiffness);
            z += currentSpeed * SimStepSize;
            z = Mathf.Min(z, m_zForward);
            forwardTime += SimStepSize;
            steps++;
        }

        if (steps >= MaxSimSteps)
        {
            // MaxValue marks failure, so the bisection treats this stiffness as too slow.
            forwardTime = float.MaxValue;
            return false;
        }
        return true;
    }

    private bool TryReadFields()
    {
        // Exactly one of the three components must be assigned; none or several both stop the
        // calculation.
        int assigned = 0;
        if (ClosedBolt != null) assigned++;
        if (OpenBolt != null) assigned++;
        if (HandgunSlide != null) assigned++;

        if (assigned == 0) { Debug.LogError("[RPMCalculator] No component assigned."); return false; }
        if (assigned > 1) { Debug.LogError("[RPMCalculator] More than one component assigned. Only assign one at a time."); return false; }

        if (ClosedBolt != null)
        {
            if (ClosedBolt.Point_Bolt_Forward == null || ClosedBolt.Point_Bolt_Rear == null)
            {
                Debug.LogError("[RPMCalculator] ClosedBolt is missing Point_Bolt_Forward or Point_Bolt_Rear.");
                return false;
            }
            m_zForward = ClosedBolt.Point_Bolt_Forward.localPosition.z;
            m_zRear = ClosedBolt.Point_Bolt_Rear.localPosition.z;
            m_speedRearward = ClosedBolt.Speed_Rearward;
            m_speedForward = ClosedBolt.Speed_Forward;
            m_springStiffness = ClosedBolt.SpringStiffness;
        }
        else if (OpenBolt != null)
        {
            if (OpenBolt.Point_Bolt_Forward == null || OpenBolt.Point_Bolt_Rear == null)
            {
                Debug.LogError("[RPMCalculator] OpenBoltReceiverBolt is missing Point_Bolt_Forward or Point_Bolt_Rear.");
                return false;
            }

            m_zForward = OpenBolt.Point_Bolt_Forward.localPosition.z;
            m_zRear = OpenBolt.Point_Bolt_Rear.localPosition.z;
            m_speedRearward = OpenBolt.BoltSpeed_Rearward;
            m_speedForward = OpenBolt.BoltSpeed_Forward;
            m_springStiffness = OpenBolt.BoltSpringStiffness;
        }
        else
        {
            // HandgunSlide is non-null here, because exactly one component was assigned and the
            // other two are null.
            if (HandgunSlide.Point_Slide_Forward == null || HandgunSlide.Point_Slide_Rear == null)
            {
                Debug.LogError("[RPMCalculator] HandgunSlide is missing Point_Slide_Forward or Point_Slide_Rear.");
                return false;
            }

            m_zForward = HandgunSlide.Point_Slide_Forward.localPosition.z;
            m_zRear = HandgunSlide.Point_Slide_Rear.localPosition.z;
            m_speedRearward = HandgunSlide.Speed_Rearward;
            m_speedForward = HandgunSlide.Speed_Forward;
            m_springStiffness = HandgunSlide.SpringStiffness;
        }

        return true;
    }

    private bool ValidateFields()
    {
        if (Mathf.Approximately(m_zForward, m_zRear))
        {
            Debug.LogError("[RPMCalculator] Forward and Rear positions are the same.");
            return false;
        }

        // The simulation moves rearward by adding this speed, so it has to be negative for the
        // bolt to reach the rear point.
        if (m_speedRearward >= 0f)
        {
            Debug.LogError($"[RPMCalculator] Rearward speed should be negative. Current value: {m_speedRearward}");
            return false;
        }

        if (m_speedForward <= 0f)
        {
            Debug.LogError($"[RPMCalculator] Forward speed must be greater than 0. Current value: {m_speedForward}");
            return false;
        }

        if (m_springStiffness <= 0f)
        {
            Debug.LogError($"[RPMCalculator] SpringStiffness must be greater than 0. Current value: {m_springStiffness}");
            return false;
        }

        return true;
    }
}
