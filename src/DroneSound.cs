using UnityEngine;

/// <summary>
/// Навешивается на корень дрона. Воспроизводит звуки удара, контакта с проводом,
/// включения и выключения моторов и пожара.
/// </summary>
internal sealed class DroneSound : MonoBehaviour
{
    private AudioSource source;
    private System.Func<bool> readArmed;
    private GameObject fire;
    private bool wasArmed;
    private bool wasOnFire;
    private float pendingImpact;
    private float nextImpactTime;
    private float nextCableContactTime;

    /// <summary>
    /// The initial armed and fire states are read here, so attaching plays no motors or crash
    /// sound.
    /// </summary>
    internal static void Attach(GameObject drone, System.Func<bool> readArmed, GameObject fire)
    {
        DroneSound sound = drone.AddComponent<DroneSound>();
        sound.readArmed = readArmed;
        sound.fire = fire;
        sound.wasArmed = readArmed();
        sound.wasOnFire = fire != null && fire.activeSelf;

        // Звуки эффектов идут из отдельного дочернего источника.
        GameObject carrier = new GameObject("Drone effects");
        carrier.transform.SetParent(drone.transform, false);
        sound.source = carrier.AddComponent<AudioSource>();
        sound.source.playOnAwake = false;
        // Mostly 3D positioning. Doppler is off, so movement does not shift pitch.
        sound.source.spatialBlend = 0.75f;
        sound.source.dopplerLevel = 0f;
        sound.source.minDistance = 5f;
    }

    /// <summary>Контакт с проводом: не чаще раза в 0.22 с и не во время пожара;
    /// сбрасывает накопленный удар.</summary>
    internal void CableContact()
    {
        if (Time.time < nextCableContactTime) return;
        if (fire != null && fire.activeSelf) return;
        nextCableContactTime = Time.time + 0.22f;
        // Clearing the pending impact, together with the contact window checked in LateUpdate,
        // keeps a cable touch from also playing as a collision.
        pendingImpact = 0f;
        SimulatorAudio.Play(SimulatorAudio.Sound.CableContact, source);
    }

    private void OnCollisionEnter(Collision collision)
    {
        // Keeps the strongest hit since the last LateUpdate. Physics callbacks run before it
        // within a frame.
        pendingImpact = Mathf.Max(pendingImpact, collision.relativeVelocity.magnitude);
    }

    // Раз в кадр: пожар, смена состояния моторов и накопленный за кадр удар.
    private void LateUpdate()
    {
        bool onFire = fire != null && fire.activeSelf;
        bool armed = readArmed();

        if (onFire)
        {
            // Crash plays once, on entering fire. While burning, motor and collision sounds are
            // skipped, but the armed state is still tracked, so no stale motor sound plays when
            // the fire ends.
            if (!wasOnFire)
                SimulatorAudio.Play(SimulatorAudio.Sound.Crash, source);
        }
        else
        {
            if (armed != wasArmed)
                SimulatorAudio.Play(armed ? SimulatorAudio.Sound.MotorsOn : SimulatorAudio.Sound.MotorsOff, source);

            // Impacts below 0.65 are silent, 0.65 up to 2.5 are soft, and 2.5 and above are hard,
            // at most once every 0.18 s.
            if (pendingImpact >= 0.65f && Time.time >= nextImpactTime && Time.time >= nextCableContactTime)
            {
                nextImpactTime = Time.time + 0.18f;
                SimulatorAudio.Play(pendingImpact >= 2.5f
                    ? SimulatorAudio.Sound.CollisionHard
                    : SimulatorAudio.Sound.CollisionSoft, source);
            }
        }

        // Cleared every frame so hits never carry over into the next one.
        pendingImpact = 0f;
        wasArmed = armed;
        wasOnFire = onFire;
    }
}
