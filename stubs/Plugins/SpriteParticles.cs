// Stand-in for the SpriteParticles effect package: the colours passed to a break effect's Play.
using UnityEngine;

namespace SpriteParticles
{
    public class SpriteParticlesParameters
    {
        public Color color1;
        public Color color2;
    }
}
