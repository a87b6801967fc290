/*
 * Creates the game's eleven particle systems with their settings and stores them in Global:
 * fire bursts and smoke for explosions and shell impacts, glowing trails behind the bullets and
 * shells, smoke from damaged pods, and the heat shimmer the flame thrower leaves on the ground.
 * Sizes and speeds are in world units; the camera looks down from about 300 units away and a
 * grid cell is 20 units wide.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace CYLATO
{
    public static class ParticlePresets
    {
        /// <summary>
        /// Creates every system, loads its content and assigns the Global fields.
        /// </summary>
        public static void CreateAll(ContentManager content)
        {
            Global.explosionParticles = Create(content, ExplosionSettings());
            Global.explosionSmokeParticles = Create(content, ExplosionSmokeSettings());
            Global.projectileTrailParticles = Create(content, ProjectileTrailSettings());
            Global.projectileEnemyTrailParticles = Create(content, ProjectileEnemyTrailSettings());
            Global.smokePlumeParticles = Create(content, SmokePlumeSettings());
            Global.explosionTrailParticles = Create(content, ExplosionTrailSettings());
            Global.smokeTrailParticles = Create(content, SmokeTrailSettings());
            Global.heatParticles = Create(content, HeatSettings());
            Global.canonExplosionParticleSystem = Create(content, CanonExplosionSettings());
            Global.CanonFlameTrailParticleSystem = Create(content, CanonFlameTrailSettings());
            Global.CanonSmokeTrailParticleSystem = Create(content, CanonSmokeTrailSettings());
        }

        static ParticleSystem Create(ContentManager content, ParticleSettings settings)
        {
            ParticleSystem system = new ParticleSystem(settings);
            system.LoadContent(content);
            return system;
        }

        /// <summary>
        /// Fire burst of an explosion: ten particles flung out sideways, growing as they fade.
        /// </summary>
        static ParticleSettings ExplosionSettings()
        {
            ParticleSettings s = new ParticleSettings();
            s.TextureName = "fire";
            s.MaxParticles = 400;
            s.Duration = TimeSpan.FromSeconds(1.5);
            s.DurationRandomness = 1;
            s.MinHorizontalVelocity = 15;
            s.MaxHorizontalVelocity = 25;
            s.MinVerticalVelocity = -15;
            s.MaxVerticalVelocity = 15;
            s.EndVelocity = 0;
            s.MinColor = new Color(255, 160, 64);
            s.MaxColor = new Color(255, 230, 160);
            s.MinRotateSpeed = -1;
            s.MaxRotateSpeed = 1;
            s.MinStartSize = 8;
            s.MaxStartSize = 12;
            s.MinEndSize = 40;
            s.MaxEndSize = 70;
            s.BlendState = BlendState.Additive;
            return s;
        }

        /// <summary>
        /// Smoke left by an explosion: slower, longer lived, drifting up.
        /// </summary>
        static ParticleSettings ExplosionSmokeSettings()
        {
            ParticleSettings s = new ParticleSettings();
            s.TextureName = "smoke";
            s.MaxParticles = 300;
            s.Duration = TimeSpan.FromSeconds(3);
            s.DurationRandomness = 0.5f;
            s.MinHorizontalVelocity = 0;
            s.MaxHorizontalVelocity = 30;
            s.MinVerticalVelocity = -5;
            s.MaxVerticalVelocity = 25;
            s.Gravity = new Vector3(0, 5, 0);
            s.EndVelocity = 0;
            s.MinColor = Color.DimGray;
            s.MaxColor = Color.LightGray;
            s.MinRotateSpeed = -2;
            s.MaxRotateSpeed = 2;
            s.MinStartSize = 8;
            s.MaxStartSize = 12;
            s.MinEndSize = 50;
            s.MaxEndSize = 80;
            s.BlendState = BlendState.NonPremultiplied;
            return s;
        }

        /// <summary>
        /// Short glowing trail behind the pods' bullets (360 particles a second per bullet).
        /// </summary>
        static ParticleSettings ProjectileTrailSettings()
        {
            ParticleSettings s = new ParticleSettings();
            s.TextureName = "fire";
            s.MaxParticles = 4000;
            s.Duration = TimeSpan.FromSeconds(0.25);
            s.DurationRandomness = 0.5f;
            s.EmitterVelocitySensitivity = 0.05f;
            s.MinHorizontalVelocity = 0;
            s.MaxHorizontalVelocity = 2;
            s.MinVerticalVelocity = -2;
            s.MaxVerticalVelocity = 2;
            s.EndVelocity = 0;
            s.MinColor = new Color(255, 220, 120);
            s.MaxColor = new Color(255, 255, 210);
            s.MinRotateSpeed = -4;
            s.MaxRotateSpeed = 4;
            s.MinStartSize = 3;
            s.MaxStartSize = 4;
            s.MinEndSize = 1;
            s.MaxEndSize = 2;
            s.BlendState = BlendState.Additive;
            return s;
        }

        /// <summary>
        /// Glowing trail behind the enemies' bullets (160 a second per bullet), red to tell them apart.
        /// </summary>
        static ParticleSettings ProjectileEnemyTrailSettings()
        {
            ParticleSettings s = new ParticleSettings();
            s.TextureName = "fire";
            s.MaxParticles = 3000;
            s.Duration = TimeSpan.FromSeconds(0.3);
            s.DurationRandomness = 0.5f;
            s.EmitterVelocitySensitivity = 0.05f;
            s.MinHorizontalVelocity = 0;
            s.MaxHorizontalVelocity = 2;
            s.MinVerticalVelocity = -2;
            s.MaxVerticalVelocity = 2;
            s.EndVelocity = 0;
            s.MinColor = new Color(255, 40, 40);
            s.MaxColor = new Color(255, 120, 200);
            s.MinRotateSpeed = -4;
            s.MaxRotateSpeed = 4;
            s.MinStartSize = 4;
            s.MaxStartSize = 5;
            s.MinEndSize = 1;
            s.MaxEndSize = 2;
            s.BlendState = BlendState.Additive;
            return s;
        }

        /// <summary>
        /// Dark smoke rising from a damaged pod (given an upward velocity of 20 by Player).
        /// </summary>
        static ParticleSettings SmokePlumeSettings()
        {
            ParticleSettings s = new ParticleSettings();
            s.TextureName = "smoke";
            s.MaxParticles = 600;
            s.Duration = TimeSpan.FromSeconds(2);
            s.DurationRandomness = 0.5f;
            s.MinHorizontalVelocity = 0;
            s.MaxHorizontalVelocity = 5;
            s.MinVerticalVelocity = 0;
            s.MaxVerticalVelocity = 5;
            s.Gravity = new Vector3(-5, 0, 0);
            s.EndVelocity = 0.75f;
            s.MinColor = new Color(40, 40, 40);
            s.MaxColor = new Color(110, 110, 110);
            s.MinRotateSpeed = -1;
            s.MaxRotateSpeed = 1;
            s.MinStartSize = 4;
            s.MaxStartSize = 7;
            s.MinEndSize = 20;
            s.MaxEndSize = 35;
            s.BlendState = BlendState.NonPremultiplied;
            return s;
        }

        /// <summary>
        /// Burning trail of the pieces an explosion throws out (20 a second per piece).
        /// </summary>
        static ParticleSettings ExplosionTrailSettings()
        {
            ParticleSettings s = new ParticleSettings();
            s.TextureName = "fire";
            s.MaxParticles = 400;
            s.Duration = TimeSpan.FromSeconds(0.75);
            s.DurationRandomness = 1;
            s.EmitterVelocitySensitivity = 0.1f;
            s.MinHorizontalVelocity = 0;
            s.MaxHorizontalVelocity = 2;
            s.MinVerticalVelocity = -2;
            s.MaxVerticalVelocity = 2;
            s.EndVelocity = 0;
            s.MinColor = new Color(255, 140, 40);
            s.MaxColor = new Color(255, 210, 120);
            s.MinRotateSpeed = -2;
            s.MaxRotateSpeed = 2;
            s.MinStartSize = 5;
            s.MaxStartSize = 7;
            s.MinEndSize = 10;
            s.MaxEndSize = 14;
            s.BlendState = BlendState.Additive;
            return s;
        }

        /// <summary>
        /// Smoke trail of the same explosion pieces.
        /// </summary>
        static ParticleSettings SmokeTrailSettings()
        {
            ParticleSettings s = new ParticleSettings();
            s.TextureName = "smoke";
            s.MaxParticles = 400;
            s.Duration = TimeSpan.FromSeconds(1.5);
            s.DurationRandomness = 0.5f;
            s.EmitterVelocitySensitivity = 0.1f;
            s.MinHorizontalVelocity = 0;
            s.MaxHorizontalVelocity = 3;
            s.MinVerticalVelocity = 0;
            s.MaxVerticalVelocity = 5;
            s.EndVelocity = 0.5f;
            s.MinColor = Color.Gray;
            s.MaxColor = Color.LightGray;
            s.MinRotateSpeed = -1;
            s.MaxRotateSpeed = 1;
            s.MinStartSize = 4;
            s.MaxStartSize = 6;
            s.MinEndSize = 14;
            s.MaxEndSize = 22;
            s.BlendState = BlendState.NonPremultiplied;
            return s;
        }

        /// <summary>
        /// Heat shimmer where the flame thrower's flames touch the ground. Drawn into the
        /// distortion target, so it is faint and additive: the colour is the amount of distortion.
        /// </summary>
        static ParticleSettings HeatSettings()
        {
            ParticleSettings s = new ParticleSettings();
            s.TextureName = "smoke";
            s.MaxParticles = 1500;
            s.Duration = TimeSpan.FromSeconds(1);
            s.DurationRandomness = 0.5f;
            s.MinHorizontalVelocity = 0;
            s.MaxHorizontalVelocity = 4;
            s.MinVerticalVelocity = 5;
            s.MaxVerticalVelocity = 15;
            s.EndVelocity = 0.5f;
            s.MinColor = new Color(64, 64, 64, 64);
            s.MaxColor = new Color(128, 128, 128, 96);
            s.MinRotateSpeed = -1;
            s.MaxRotateSpeed = 1;
            s.MinStartSize = 6;
            s.MaxStartSize = 10;
            s.MinEndSize = 16;
            s.MaxEndSize = 24;
            s.BlendState = BlendState.Additive;
            return s;
        }

        /// <summary>
        /// Bigger fire burst where a shell or a mine explodes (16 particles each time).
        /// </summary>
        static ParticleSettings CanonExplosionSettings()
        {
            ParticleSettings s = new ParticleSettings();
            s.TextureName = "fire";
            s.MaxParticles = 600;
            s.Duration = TimeSpan.FromSeconds(1.5);
            s.DurationRandomness = 1;
            s.MinHorizontalVelocity = 20;
            s.MaxHorizontalVelocity = 40;
            s.MinVerticalVelocity = -20;
            s.MaxVerticalVelocity = 20;
            s.EndVelocity = 0;
            s.MinColor = new Color(255, 150, 60);
            s.MaxColor = new Color(255, 240, 180);
            s.MinRotateSpeed = -1;
            s.MaxRotateSpeed = 1;
            s.MinStartSize = 10;
            s.MaxStartSize = 15;
            s.MinEndSize = 60;
            s.MaxEndSize = 100;
            s.BlendState = BlendState.Additive;
            return s;
        }

        /// <summary>
        /// Glowing flame behind a shell (140 or 80 a second per shell).
        /// </summary>
        static ParticleSettings CanonFlameTrailSettings()
        {
            ParticleSettings s = new ParticleSettings();
            s.TextureName = "fire";
            s.MaxParticles = 2000;
            s.Duration = TimeSpan.FromSeconds(0.3);
            s.DurationRandomness = 0.5f;
            s.EmitterVelocitySensitivity = 0.05f;
            s.MinHorizontalVelocity = 0;
            s.MaxHorizontalVelocity = 3;
            s.MinVerticalVelocity = -3;
            s.MaxVerticalVelocity = 3;
            s.EndVelocity = 0;
            s.MinColor = new Color(255, 120, 30);
            s.MaxColor = new Color(255, 200, 90);
            s.MinRotateSpeed = -4;
            s.MaxRotateSpeed = 4;
            s.MinStartSize = 5;
            s.MaxStartSize = 7;
            s.MinEndSize = 2;
            s.MaxEndSize = 3;
            s.BlendState = BlendState.Additive;
            return s;
        }

        /// <summary>
        /// Smoke behind a shell, lasting longer than its flame.
        /// </summary>
        static ParticleSettings CanonSmokeTrailSettings()
        {
            ParticleSettings s = new ParticleSettings();
            s.TextureName = "smoke";
            s.MaxParticles = 3000;
            s.Duration = TimeSpan.FromSeconds(1);
            s.DurationRandomness = 0.5f;
            s.EmitterVelocitySensitivity = 0.05f;
            s.MinHorizontalVelocity = 0;
            s.MaxHorizontalVelocity = 3;
            s.MinVerticalVelocity = 0;
            s.MaxVerticalVelocity = 4;
            s.EndVelocity = 0.5f;
            s.MinColor = Color.Gray;
            s.MaxColor = Color.LightGray;
            s.MinRotateSpeed = -1;
            s.MaxRotateSpeed = 1;
            s.MinStartSize = 3;
            s.MaxStartSize = 4;
            s.MinEndSize = 10;
            s.MaxEndSize = 16;
            s.BlendState = BlendState.NonPremultiplied;
            return s;
        }
    }
}
