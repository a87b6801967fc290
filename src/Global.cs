/*
 * Shared state of the whole game: the services the Game class creates at start (device, content,
 * sprite batch, screen manager, audio, save device), the match's players, enemies, managers, pools
 * and particle systems, and the lighting values the model effects read. Everything is static and
 * read as Global.x.
 */
using System;
using System.Collections.Generic;
using EasyStorage;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace CYLATO
{
    public static class Global
    {
        /// <summary>
        /// Kinds of gameplay packet; each is written as the first Int32 of its packet.
        /// </summary>
        public enum PacketTypes
        {
            playerDeath,
            playerSpawn,
            playerData,
            enemyDamages,
            enemySpawn,
            enemyDeath,
            enemyData,
            itemSpawn,
        }

        public static Game game;
        public static GraphicsDevice graphicsDevice;
        public static ContentManager content;
        public static SpriteBatch spriteBatch;
        public static SpriteFont spriteFont;
        /// <summary>Title-safe 90% of the 1280x720 window.</summary>
        public static Rectangle SafeArea;
        public static ScreenManager screenManager;
        public static AudioManager audioManager;
        public static SaveDevice saveDevice;
        public static Random rand;
        public static CAMERA cam;

        /// <summary>GameState value; written by the menus, read by nothing.</summary>
        public static int state;
        /// <summary>GameMode value; GameMode.STARS (1) runs the five-minute round.</summary>
        public static int gamemode;

        public static Player[] players;
        public static Enemy[] enemies;
        public static ItemManager itemManager;
        public static TeleportersManager teleportManager;
        public static Lightning2 eclair;
        public static Laser laser;
        public static FlameThrower flames;

        public static List<Effect> listEffects;
        public static List<Effect> listAlphaEffects;
        public static List<Effect> listShadowEffects;
        public static List<Effect> listDistortEffects;

        public static InterpolatorCollection interpolators;
        public static TimerCollection timers;

        public static ParticleEmitterCollection particleEmitterCollection;
        public static ParticleSystem explosionParticles;
        public static ParticleSystem explosionSmokeParticles;
        public static ParticleSystem projectileTrailParticles;
        public static ParticleSystem projectileEnemyTrailParticles;
        public static ParticleSystem smokePlumeParticles;
        public static ParticleSystem explosionTrailParticles;
        public static ParticleSystem smokeTrailParticles;
        public static ParticleSystem heatParticles;
        public static ParticleSystem canonExplosionParticleSystem;
        public static ParticleSystem CanonFlameTrailParticleSystem;
        public static ParticleSystem CanonSmokeTrailParticleSystem;

        public static ExplosionCollection explosionCollection;
        public static DistortExplosionCollection distortExplosionCollection;
        public static BombCollection bombCollection;
        public static BulletCollection bulletCollection;
        public static BulletEnemyCollection bulletEnemyCollection;
        public static DoubleCanonCollection doubleCanonCollection;
        public static CanonCollection canonCollection;

        public static QuadRenderer quadRenderer;

        public static Vector4 lightAmbient;
        /// <summary>A field, so that the match can move its X and Z with the local player.</summary>
        public static Vector3 light1Pos;
        public static Vector4 light1Color;
        public static Vector4 specularColor;
        public static float specularIntensity;
        public static float specularPower;
        public static Matrix lightViewProjection;
        public static BoundingFrustum LightFrustum;

        /// <summary>Speed of the players' double canon shells.</summary>
        public static float playerDoubleCanonVelocity = 620;
        /// <summary>Homing targets are (type &lt;&lt; 16) + index: type 1 player, 2 enemy.</summary>
        public static int playerIndexTarget = 1 << 16;
        public static int enemyIndexTarget = 2 << 16;
    }
}
