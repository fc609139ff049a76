/*
 * Declares a MotionSystem platform device that adds nothing to the base behaviour.
 */
using UnityEngine;

namespace LorreNix.PlatformPackage
{
    public class DynamicPlatformDevice_MotionSystem : DynamicPlatformDevice_Base
    {

    }
}
