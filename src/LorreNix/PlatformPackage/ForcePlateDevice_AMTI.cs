/*
 * Force plate device that inherits all base behaviour unchanged.
 */
using AForge.Math;
using UnityEngine;

namespace LorreNix.PlatformPackage
{
    public class ForcePlateDevice_AMTI : ForcePlateDevice_Base
    {        
    }
}
