/*
 * Maps keyboard, gamepad axes and SteamVR controller actions to session controls each frame while
 * the static enableInputs flag is set. Space or a gamepad button toggles play and pause through
 * the UI buttons. Keypad and left joystick rotate the view through RotationManager except in
 * Optotree. Arrow keys and shoulder buttons change rotation speed, and keypad plus and minus
 * change opacity; each value is written to Variables and mirrored on its slider. Triggers toggle
 * the aim target and the Optospace nebula, and the VR laser action shows a pointer per hand.
 * Return with the marking popup open saves the mark and quits even while inputs are disabled.
 */
using UnityEngine;
using UnityEngine.UI;
using Valve.VR;

public class InputManager : MonoBehaviour
{

    /// <summary>
    /// Replaced in Start by the main camera's first child, so any inspector value is overwritten.
    /// </summary>
    public GameObject Target;
    public SteamVR_Action_Boolean laserAction;
    public SteamVR_Behaviour_Pose leftController;
    public GameObject LaserPointerLeft;
    public SteamVR_Behaviour_Pose rightController;
    public GameObject LaserPointerRight;
    /// <summary>
    /// Static so Game can block all controls while the end popup waits for a mark; every Start sets
    /// it back to true.
    /// </summary>
    public static bool enableInputs;

    private Vector2 controllerLeftJoystick;
    private Vector2 controllerRightJoystick;
    /// <summary>
    /// Latches for the analog triggers: a toggle fires when the axis reaches 1 and rearms only when
    /// it returns to 0, so holding a trigger toggles once.
    /// </summary>
    private bool targetLock;
    private bool nebulaLock;
    private GameObject NebulaOptospace;

    private void Start()
    {
        // Expects the Optospace environment to have a child with a child of its own, which is the
        // nebula toggled below. Target is the camera's first child.
        NebulaOptospace = EnvironmentManager.instance.Environments[(int)Variables.Environment.Optospace].transform.GetChild(0).GetChild(0).gameObject;
        Target = Camera.main.transform.GetChild(0).gameObject;
        targetLock = false;
        // In Optotree the view is reset to orientation 0,0, and the rotation block in Update is
        // skipped, so it stays there.
        if (Variables.instance.CurrentEnvironment == Variables.Environment.Optotree)
        {
            RotationManager.instance.SetPlayerHorOrientation(0);
            RotationManager.instance.SetPlayerVerOrientation(0);

        }

        enableInputs = true;
    }

    private void Update()
    {
        if (enableInputs)
        {
            if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.JoystickButton6))
            {
                // The visible button decides the action: with Pause hidden, Play is invoked,
                // otherwise Pause, so the toggle follows the UI state.
                if (!UIManagerExercice.instance.PauseButton.gameObject.activeSelf)
                {
                    UIManagerExercice.instance.PlayButton.onClick.Invoke();
                }
                else
                {
                    UIManagerExercice.instance.PauseButton.onClick.Invoke();
                }
            }

            controllerRightJoystick.x = Input.GetAxis("HorizontalRight");
            // Axis dead zone is 0.4 either side; opacity moves 50 units per second within 0..100,
            // e.g. at 60 fps one frame takes 80 to about 79.17.
            if (Input.GetKey(KeyCode.KeypadMinus) || controllerRightJoystick.x < -0.4f)
            {
                // The compound assignment writes the unclamped value first, then the outer
                // assignment stores the clamped one, which is also passed to the slider.
                UIManagerExercice.instance.OpacitySliderblock.SetValue(Variables.instance.Opacity = Mathf.Clamp(Variables.instance.Opacity -= Time.deltaTime * 50, 0f, 100f));
            }
            if (Input.GetKey(KeyCode.KeypadPlus) || controllerRightJoystick.x > 0.4f)
            {
                UIManagerExercice.instance.OpacitySliderblock.SetValue(Variables.instance.Opacity = Mathf.Clamp(Variables.instance.Opacity += Time.deltaTime * 50, 0f, 100f));
            }

            if (Input.GetKeyDown(KeyCode.Q))
            {
                Target.SetActive(!Target.activeSelf);
            }

            // Compared with exactly 1 and 0, so a partly pressed trigger neither toggles nor
            // rearms the latch.
            if (Input.GetAxis("TriggerRight") == 1 && !targetLock)
            {
                Target.SetActive(!Target.activeSelf);
                targetLock = true;
            }
            else if (Input.GetAxis("TriggerRight") == 0 && targetLock)
            {
                targetLock = false;
            }



            if (Variables.instance.CurrentEnvironment != Variables.Environment.Optotree)
            {

                controllerLeftJoystick.x = Input.GetAxis("Horizontal");
                controllerLeftJoystick.y = Input.GetAxis("Vertical");



                // Keypad keys and the joystick share the same steps, repeating every frame while
                // held; keypad 1, 3, 7 and 9 combine one vertical and one horizontal step for
                // diagonals.
                if (Input.GetKey(KeyCode.Keypad2) || controllerLeftJoystick.y < -0.4f) RotationManager.instance.IncrementPlayerVertOrientation();
                if (Input.GetKey(KeyCode.Keypad4) || controllerLeftJoystick.x < -0.4f) RotationManager.instance.IncrementPlayerHorOrientation();
                if (Input.GetKey(KeyCode.Keypad6) || controllerLeftJoystick.x > 0.4f) RotationManager.instance.DecrementPlayerHorOrientation();
                if (Input.GetKey(KeyCode.Keypad8) || controllerLeftJoystick.y > 0.4f) RotationManager.instance.DecrementPlayerVertOrientation();

                if (Input.GetKey(KeyCode.Keypad1))
                {
                    RotationManager.instance.IncrementPlayerVertOrientation();
                    RotationManager.instance.IncrementPlayerHorOrientation();
                }
                if (Input.GetKey(KeyCode.Keypad3))
                {
                    RotationManager.instance.IncrementPlayerVertOrientation();
                    RotationManager.instance.DecrementPlayerHorOrientation();
                }
                if (Input.GetKey(KeyCode.Keypad7))
                {
                    RotationManager.instance.DecrementPlayerVertOrientation();
                    RotationManager.instance.IncrementPlayerHorOrientation();
                }
                if (Input.GetKey(KeyCode.Keypad9))
                {
                    RotationManager.instance.DecrementPlayerVertOrientation();
                    RotationManager.instance.DecrementPlayerHorOrientation();
                }

                // H, T and V use GetKey, so holding them resets and recenters every frame, while
                // the gamepad buttons fire once per press; each sets fixed orientation values,
                // then recenters the VR view.
                if (Input.GetKey(KeyCode.H) || Input.GetKeyDown(KeyCode.JoystickButton1))//HAZARD or joystick green button
                {
                    RotationManager.instance.SetPlayerHorOrientation(0);
                    RotationManager.instance.SetPlayerVerOrientation(0);
                    SteamVR_Recenter.instance.Recenter();
                }

                if (Input.GetKey(KeyCode.T) || Input.GetKeyDown(KeyCode.JoystickButton3))//TOP or joystick blue button
                {
                    RotationManager.instance.SetPlayerHorOrientation(0);
                    RotationManager.instance.SetPlayerVerOrientation(90);
                    SteamVR_Recenter.instance.Recenter();
                }

                if (Input.GetKey(KeyCode.V) || Input.GetKeyDown(KeyCode.JoystickButton2))//SIDE or joystick red button
                {
                    RotationManager.instance.SetPlayerHorOrientation(90);
                    RotationManager.instance.SetPlayerVerOrientation(0);
                    SteamVR_Recenter.instance.Recenter();

                }

            }

            if (Input.GetKeyDown(KeyCode.R) || Input.GetKeyDown(KeyCode.JoystickButton0))
            {
                RotationManager.instance.ReverseSpeed();
            }

            // Speed changes by 10 per second with down/up or shoulder buttons and 50 per second
            // with left/right, clamped to -50..50; e.g. Right held 0.5 s from 40 gives 65, stored
            // as 50.
            if (Input.GetKey(KeyCode.DownArrow) || Input.GetKey(KeyCode.JoystickButton4))
            {
                UIManagerExercice.instance.SpeedSliderblock.SetValue(Variables.instance.RotationSpeed = Mathf.Clamp(Variables.instance.RotationSpeed -= Time.deltaTime * 10, -50, 50));
            }
            if (Input.GetKey(KeyCode.LeftArrow))
            {
                UIManagerExercice.instance.SpeedSliderblock.SetValue(Variables.instance.RotationSpeed = Mathf.Clamp(Variables.instance.RotationSpeed -= Time.deltaTime * 50, -50, 50));
            }

            if (Input.GetKey(KeyCode.UpArrow) || Input.GetKey(KeyCode.JoystickButton5))
            {
                UIManagerExercice.instance.SpeedSliderblock.SetValue(Variables.instance.RotationSpeed = Mathf.Clamp(Variables.instance.RotationSpeed += Time.deltaTime * 10, -50, 50));
            }
            if (Input.GetKey(KeyCode.RightArrow))
            {
                UIManagerExercice.instance.SpeedSliderblock.SetValue(Variables.instance.RotationSpeed = Mathf.Clamp(Variables.instance.RotationSpeed += Time.deltaTime * 50, -50, 50));
            }


            // W works only in Optospace, while the left trigger below toggles the nebula in any
            // environment.
            if (Input.GetKeyDown(KeyCode.W) && Variables.instance.CurrentEnvironment == Variables.Environment.Optospace)
            {
                NebulaOptospace.SetActive(!NebulaOptospace.activeSelf);
            }
            if (Input.GetAxis("TriggerLeft") == 1 && !nebulaLock)
            {
                NebulaOptospace.SetActive(!NebulaOptospace.activeSelf);
                nebulaLock = true;
            }
            else if (Input.GetAxis("TriggerLeft") == 0 && nebulaLock)
            {
                nebulaLock = false;
            }


            //LASER POINTER CONTROLLERS
            if (laserAction.stateDown && laserAction.trackedDeviceIndex == leftController.GetDeviceIndex())
            {
                // stateDown and stateUp are true only on the frame the action changes, and
                // trackedDeviceIndex picks the hand, so each pointer shows while its own button is
                // held.
                LaserPointerLeft.SetActive(true);
            }
            else if (laserAction.stateUp && laserAction.trackedDeviceIndex == leftController.GetDeviceIndex())
            {
                LaserPointerLeft.SetActive(false);
            }

            if (laserAction.stateDown && laserAction.trackedDeviceIndex == rightController.GetDeviceIndex())
            {
                LaserPointerRight.SetActive(true);
            }
            else if (laserAction.stateUp && laserAction.trackedDeviceIndex == rightController.GetDeviceIndex())
            {
                LaserPointerRight.SetActive(false);
            }
        }

        // Sits outside the enableInputs check because inputs are disabled while the marking popup
        // waits for the mark.
        if (Input.GetKeyDown(KeyCode.Return) && UIManagerExercice.instance.MarkingPopup.gameObject.activeSelf) {
            UIManagerExercice.instance.AddMarkToOutput();
            Game.instance.ForceQuit();
        }
    }
}
