/*
 * Keeps the bonuses, stars and weapons placed on the map in a fixed 128-slot pool, registers each
 * one in the shared Intersection grid, and draws every live slot with one shared model per kind
 * and variant. The getNewBonus, getNewStar and getNewWeapon methods each run their own timer;
 * while the live count of that kind is under its cap, they propose a random point inside a random
 * entry of the loaded Areas asset and reject it if its grid cell already holds anything. They only
 * suggest a type and position; the kind counters change only in Add and Del. Stars queued through
 * addNewStar are handed out before any timed star. LoadContent must run before the getNew methods
 * and the Draw passes, and Initialize must run before Add.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;


namespace CYLATO
{
    public class ItemManager
    {
        /**************************************************************/
        public struct Item
        {
            /// <summary>
            /// Decides which model array the Draw passes index and which kind counter Add and Del
            /// change.
            /// </summary>
            public itemType type;   // Tipo de item
            /// <summary>
            /// The Draw passes use this as an index into the model array of the item's type, so it
            /// must stay below that array's length: 2 for bonuses, 3 for stars and 6 for weapons.
            /// </summary>
            public int val;         // Valor almacenado
            public Vector3 position; // Posicion en el mapa

            /// <summary>
            /// Row-major cell index computed once in Add from X and Z. No method moves an item
            /// after Add, so Del removes the grid entry from this same cell.
            /// </summary>
            public int gridcell;    // Posición en la grid
            /// <summary>
            /// The exact int placed in the grid list; Del removes it by value, so it must match
            /// what Add inserted.
            /// </summary>
            public int valGrid;     // Valor almacenado en la grid
        }
        /**************************************************************/
        const float squareRayon = 36.0f;

        /// <summary>
        /// Caps on live items per kind. While a count sits at its cap, the matching getNew method
        /// stops advancing its timer and returns false.
        /// </summary>
        const int maxBonus = 4;
        const int maxStars = 20;
        const int maxWeapons = 3;

        /// <summary>
        /// Spawn intervals in milliseconds, compared with a strict greater-than against the
        /// accumulated timers.
        /// </summary>
        const int timeInitiateBonus = 5000; // 5 segundos
        const int timeInitiateStar = 2000; // 2 segundos
        const int timeInitiateWeapon = 5000; // 5 segundos

        /// <summary>
        /// Spawn regions. In each entry, p1 and p2 are opposite rectangle corners, and their Y
        /// components are used as world Z.
        /// </summary>
        Areas ItemsAreas;

        /// <summary>
        /// Live item counts per kind, raised in Add and lowered in Del.
        /// </summary>
        int numBonus = 0;
        int numStars = 0;
        int numWeapons = 0;

        // Items almacenados por el juego
        Item[] Items;
        /// <summary>
        /// firstFree and lastFree form a ring over FreeList that wraps with &amp; 127. Add reads at
        /// firstFree and Del writes after lastFree. Add refuses when the two are equal, so at most
        /// 127 of the 128 slots can be live: starting from 0 and 127, the 127th Add brings
        /// firstFree to 127.
        /// </summary>
        int firstFree;
        int lastFree;
        /// <summary>
        /// Indices of free slots in Items, consumed in ring order.
        /// </summary>
        int[] FreeList;
        /// <summary>
        /// Set to 1 for a live slot and 0 for a free one. The Draw passes scan all 128 entries and
        /// skip the zeros.
        /// </summary>
        int[] ItemsUsed;
        /******************************/

        BELBEDORModel[] bonusModels;
        BELBEDORModel[] starModels;
        BELBEDORModel[] weaponModels;

        /// <summary>
        /// Per-kind accumulated milliseconds since the last spawn attempt. They reset only when
        /// their interval is exceeded.
        /// </summary>
        int elapsedTimeBonus = 0;
        int elapsedTimeStar = 0;
        int elapsedTimeWeapon = 0;

        Random random;

        /// <summary>
        /// FIFO queue of star requests filled by addNewStar. Its val field already holds the model
        /// index 0, 1 or 2.
        /// </summary>
        List<Item> listNewStars;    // Lista de estrellas generadas por el usuario, o varios usoarios

        /**************************************************************/
        public void Initialize()
        {
            // Resets timers, counters, the star queue and the pool. It does not touch
            // Intersection.grid.
            random = new Random();
            elapsedTimeBonus = 0;
            elapsedTimeStar = 0;
            elapsedTimeWeapon = 0;
            numBonus = 0;
            numStars = 0;
            numWeapons = 0;
            listNewStars = new List<Item>();

            Items = new Item[128];
            ItemsUsed = new int[128];
            firstFree = 0;
            lastFree = 128 - 1;
            FreeList = new int[128];

            // Every slot starts free, and FreeList holds the indices 0 to 127 in order.
            for (int i = 0; i < 128; i++)
            {
                ItemsUsed[i] = 0;
                FreeList[i] = i;
            }
        }
        /**************************************************************/
        private Microsoft.Xna.Framework.Content.ContentManager content;
        private GraphicsDevice GraphicsDevice;
        /**************************************************************/
        public ItemManager(Microsoft.Xna.Framework.Content.ContentManager content, GraphicsDevice GraphicsDevice)
        {
            this.content = content;
            this.GraphicsDevice = GraphicsDevice;
        }
        /**************************************************************/
        public void LoadContent(string name)
        {
            // The Areas asset read here is what all three getNew methods sample from, so they
            // cannot run before this call.
            ItemsAreas = content.Load<Areas>(name);

            // Each model is loaded once and drawn at every item position that uses it. The array
            // sizes 2, 3 and 6 match the type ranges that getNewBonus, addNewStar and getNewWeapon
            // produce.
            bonusModels = new BELBEDORModel[2];

            bonusModels[0] = content.Load<BELBEDORModel>("game\\models\\bonus01\\bonus");
            bonusModels[0].Initialize(GraphicsDevice, false);
            bonusModels[0].LoadContent();

            bonusModels[1] = content.Load<BELBEDORModel>("game\\models\\bonus04\\bonus");
            bonusModels[1].Initialize(GraphicsDevice, false);
            bonusModels[1].LoadContent();

            starModels = new BELBEDORModel[3];

            starModels[0] = content.Load<BELBEDORModel>("game\\models\\stars\\star_01");
            starModels[0].Initialize(GraphicsDevice, false);
            starModels[0].LoadContent();

            starModels[1] = content.Load<BELBEDORModel>("game\\models\\stars\\star_10");
            starModels[1].Initialize(GraphicsDevice, false);
            starModels[1].LoadContent();

            starModels[2] = content.Load<BELBEDORModel>("game\\models\\stars\\star_50");
            starModels[2].Initialize(GraphicsDevice, false);
            starModels[2].LoadContent();

            weaponModels = new BELBEDORModel[6];

            weaponModels[0] = content.Load<BELBEDORModel>("game\\models\\weapon01\\gatling_bonus");
            weaponModels[0].Initialize(GraphicsDevice, false);
            weaponModels[0].LoadContent();

            weaponModels[1] = content.Load<BELBEDORModel>("game\\models\\weapon02\\Laserbonus");
            weaponModels[1].Initialize(GraphicsDevice, false);
            weaponModels[1].LoadContent();

            weaponModels[2] = content.Load<BELBEDORModel>("game\\models\\weapon03\\canonbonus");
            weaponModels[2].Initialize(GraphicsDevice, false);
            weaponModels[2].LoadContent();

            weaponModels[3] = content.Load<BELBEDORModel>("game\\models\\weapon04\\lanceflammebonus");
            weaponModels[3].Initialize(GraphicsDevice, false);
            weaponModels[3].LoadContent();

            weaponModels[4] = content.Load<BELBEDORModel>("game\\models\\weapon05\\canondoublebonus");
            weaponModels[4].Initialize(GraphicsDevice, false);
            weaponModels[4].LoadContent();
            
            weaponModels[5] = content.Load<BELBEDORModel>("game\\models\\weapon06\\w_lightning_bonus");
            weaponModels[5].Initialize(GraphicsDevice, false);
            weaponModels[5].LoadContent();
        }
        /**************************************************************/
        public bool getNewBonus(GameTime gameTime, out bonusType t, out Vector3 p)
        {
            t = bonusType.bonus01;
            p = Vector3.Zero;

            // At the cap, the timer is neither advanced nor reset, so any partial progress is kept
            // for later.
            if (numBonus < maxBonus)
            {
                // ElapsedGameTime.Milliseconds drops fractional milliseconds, so a 16.67 ms frame
                // adds 16, and 5000 is reached after slightly more real time.
                elapsedTimeBonus += gameTime.ElapsedGameTime.Milliseconds;

                if (elapsedTimeBonus > timeInitiateBonus)
                {
                    // The timer is reset before the occupancy check, so a rejected spot waits a
                    // whole new interval before the next try.
                    elapsedTimeBonus = 0;

                    // Calcular posición del mapa
                    float factor = 1.0f / ItemsAreas.list.Count;
                    // Multiplying a [0,1) random by the area count picks a uniform index. With 5
                    // areas, a random value of 0.73 gives 3.65, which becomes index 3.
                    float val = (float)random.NextDouble();
                    val /= factor;
                    int index = (int)val;

                    Vector2 p1 = ItemsAreas.list[index].p1;
                    Vector2 p2 = ItemsAreas.list[index].p2;

                    // Calcular tipo bonus
                    factor = 1.0f / 2;
                    // A random value times 2 truncates to 0 or 1, which matches the two bonus
                    // models.
                    val = (float)random.NextDouble();
                    val /= factor;
                    t = (bonusType)(int)val;

                    // Uniform point inside the chosen rectangle. p.Y stays 0.
                    p.X = (float)random.NextDouble() * (p2.X - p1.X) + p1.X;
                    p.Z = (float)random.NextDouble() * (p2.Y - p1.Y) + p1.Y;

                    // Same cell formula Add uses. For example, with factor 0.1 and sX 50, a point
                    // 35 units past zonemin.X and 12 past zonemin.Z gives cell 3 + 1 * 50 = 53.
                    int xcell = (int)((p.X - Intersection.collisionMAP.zonemin.X) * Intersection.collisionMAP.factor);
                    int zcell = (int)((p.Z - Intersection.collisionMAP.zonemin.Z) * Intersection.collisionMAP.factor);

                    int gridcell = xcell + zcell * Intersection.collisionMAP.sX;

                    // Any entry in the cell, whether an item or any other registered object,
                    // blocks the spawn.
                    if (Intersection.grid.listObjects[gridcell].Count > 0)
                    {
                        // Hay un item, no generamos bonus
                        return false;
                    }
                    // Nothing is stored here; the caller receives t and p, and the bonus count
                    // only rises if Add is called.
                    return true;
                }
            }
            return false;
        }
        /**************************************************************/
        public void addNewStar(int val, Vector3 pos)
        {
            Item i = new Item();
            i.position = pos;
            i.type = itemType.star;
            // Maps a star value to its model index: 1 goes to 0, 10 to 1, and 50 to 2. Any other
            // value leaves val at its default of 0, the first star model.
            switch (val)
            {
                case 1: i.val = 0; break;
                case 10: i.val = 1; break;
                case 50: i.val = 2; break;
            }
            listNewStars.Add(i);
        }
        /**************************************************************/
        public bool getNewStar(GameTime gameTime, out starType t, out Vector3 p)
        {
            // Queued stars come out one per call in insertion order, ahead of the timer, with no
            // cap check and no cell occupancy check.
            if (listNewStars.Count > 0)
            {
                t = (starType)listNewStars[0].val;
                p = listNewStars[0].position;
                listNewStars.RemoveAt(0);
                return true;
            }

            t = starType.star01;
            p = Vector3.Zero;

            if (numStars < maxStars)
            {
                elapsedTimeStar += gameTime.ElapsedGameTime.Milliseconds;

                // Random stars use the same area sampling and cell rejection as getNewBonus, but
                // the type is always the first star variant.
                if (elapsedTimeStar > timeInitiateStar)
                {
                    elapsedTimeStar = 0;

                    // Calcular posición del mapa
                    float factor = 1.0f / ItemsAreas.list.Count;
                    float val = (float)random.NextDouble();
                    val /= factor;
                    int index = (int)val;

                    Vector2 p1 = ItemsAreas.list[index].p1;
                    Vector2 p2 = ItemsAreas.list[index].p2;

                    // Calcular tipo star
                    t = starType.star01;

                    p.X = (float)random.NextDouble() * (p2.X - p1.X) + p1.X;
                    p.Z = (float)random.NextDouble() * (p2.Y - p1.Y) + p1.Y;

                    int xcell = (int)((p.X - Intersection.collisionMAP.zonemin.X) * Intersection.collisionMAP.factor);
                    int zcell = (int)((p.Z - Intersection.collisionMAP.zonemin.Z) * Intersection.collisionMAP.factor);

                    int gridcell = xcell + zcell * Intersection.collisionMAP.sX;

                    if (Intersection.grid.listObjects[gridcell].Count > 0)
                    {
                        // Hay un item, no generamos bonus
                        return false;
                    }
                    return true;
                }
            }
            return false;
        }
        /**************************************************************/
        public bool getNewWeapon(GameTime gameTime, out weaponType t, out Vector3 p)
        {
            t = weaponType.weapon01;
            p = Vector3.Zero;

            // Weapons follow the bonus logic, with a cap of 3 and a 5000 ms interval.
            if (numWeapons < maxWeapons)
            {
                elapsedTimeWeapon += gameTime.ElapsedGameTime.Milliseconds;

                if (elapsedTimeWeapon > timeInitiateWeapon)
                {
                    elapsedTimeWeapon = 0;

                    // Calcular posición del mapa
                    float factor = 1.0f / ItemsAreas.list.Count;
                    float val = (float)random.NextDouble();
                    val /= factor;
                    int index = (int)val;

                    Vector2 p1 = ItemsAreas.list[index].p1;
                    Vector2 p2 = ItemsAreas.list[index].p2;

                    // Calcular tipo weapon
                    factor = 1.0f / 6;
                    // A random value times 6 truncates to 0 through 5, one per weapon model.
                    val = (float)random.NextDouble();
                    val /= factor;
                    t = (weaponType)(int)val;

                    p.X = (float)random.NextDouble() * (p2.X - p1.X) + p1.X;
                    p.Z = (float)random.NextDouble() * (p2.Y - p1.Y) + p1.Y;

                    int xcell = (int)((p.X - Intersection.collisionMAP.zonemin.X) * Intersection.collisionMAP.factor);
                    int zcell = (int)((p.Z - Intersection.collisionMAP.zonemin.Z) * Intersection.collisionMAP.factor);

                    int gridcell = xcell + zcell * Intersection.collisionMAP.sX;

                    if (Intersection.grid.listObjects[gridcell].Count > 0)
                    {
                        // Hay un item, no generamos bonus
                        return false;
                    }
                    return true;
                }
            }
            return false;
        }
        /**************************************************************/
        public void Add(itemType t, int v, Vector3 p)
        {
            // When the ring is exhausted, the item is dropped silently and no counter changes.
            if (firstFree != lastFree)
            {
                switch (t)
                {
                    case itemType.bonus: numBonus++; break;
                    case itemType.star: numStars++; break;
                    case itemType.weapon: numWeapons++; break;
                }
                // Takes the next free slot from the head of the ring.
                int i = FreeList[firstFree];
                Items[i].type = t;
                Items[i].val = v;
                Items[i].position = p;

                // Calcular la posición en la grid, para solo consultar los items realmente cercanos
                int tileX = (int)((p.X - Intersection.collisionMAP.zonemin.X) * Intersection.collisionMAP.factor);
                int tileZ = (int)((p.Z - Intersection.collisionMAP.zonemin.Z) * Intersection.collisionMAP.factor);

                Items[i].gridcell = tileX + tileZ * Intersection.collisionMAP.sX;

                // In the grid, an entry's upper bits give its type and its low 16 bits its index,
                // matching the split used in Laser.Generate. 262144 is 4 << 16, so slot 7 is
                // stored as 262151.
                Items[i].valGrid = 262144 + i;   // <-- Ponemos una identificación de (Item_isIn_gridcell == true)

                // Registers the item so the getNew occupancy checks and grid scans can see it.
                Intersection.grid.listObjects[Items[i].gridcell].Add(Items[i].valGrid);     // <--- Añadimos el item en el grid
                ItemsUsed[i] = 1;
                // Advances the ring head, wrapping from 127 back to 0.
                firstFree++;
                firstFree &= 127;
            }
        }
        /**************************************************************/
        public void Del(int index)
        {
            // index must be a live slot. The kind counter drops so its timer can run again.
            switch (Items[index].type)
            {
                case itemType.bonus: numBonus--; break;
                case itemType.star: numStars--; break;
                case itemType.weapon: numWeapons--; break;
            }

            // Removes the exact value Add inserted from the cell recorded at Add time.
            Intersection.grid.listObjects[Items[index].gridcell].Remove(Items[index].valGrid);     // <--- Eliminamos el item en el grid
            
            // Pushes the freed index onto the ring tail. The slot can be reused once firstFree
            // reaches it.
            lastFree++;
            lastFree &= 127;
            FreeList[lastFree] = index;
            ItemsUsed[index] = 0;
        }
        /**************************************************************/
        public int checkCollision(int index, Vector3 p, float r, out itemType t, out int v)
        {
            // On a miss, the out values are left as bonus and 0.
            t = itemType.bonus;
            v = 0;
            Vector3 V = Vector3.Zero;
            V.X = Items[index].position.X - p.X;
            V.Z = Items[index].position.Z - p.Z;

            // Squared distance on the XZ plane only, compared with r + 36. With r = 0, an item
            // within 6 units counts as a hit; at 5 units, d = 25 passes, and at 7 units, d = 49
            // fails.
            float d = V.X * V.X + V.Z * V.Z;
            if (d <= r + squareRayon)
            {
                t = Items[index].type;
                v = Items[index].val;
                return index;
            }
            return -1;
        }
        /**************************************************************/
        public float sqDistance(int index, Vector3 p, out itemType t, out int v)
        {
            // Unlike checkCollision, this always returns the squared XZ distance, with no
            // threshold.
            t = Items[index].type;
            v = Items[index].val;

            Vector3 V = Vector3.Zero;
            V.X = Items[index].position.X - p.X;
            V.Z = Items[index].position.Z - p.Z;

            return V.X * V.X + V.Z * V.Z;
        }
        /**************************************************************/
        public Vector3 position(int index)
        {
            return Items[index].position;
        }
        /**************************************************************/
        public void Update(GameTime gameTime)
        {
            // All items of the same variant share one model object, so each model is advanced once
            // per call rather than once per item.
            bonusModels[0].Update(gameTime);
            bonusModels[1].Update(gameTime);

            starModels[0].Update(gameTime);
            starModels[1].Update(gameTime);
            starModels[2].Update(gameTime);

            weaponModels[0].Update(gameTime);
            weaponModels[1].Update(gameTime);
            weaponModels[2].Update(gameTime);
            weaponModels[3].Update(gameTime);
            weaponModels[4].Update(gameTime);
            weaponModels[5].Update(gameTime);
        }
        /**************************************************************/
        public int Draw(RenderTarget2D shadowmap)
        {
            int trianglesDrawn = 0;
            // Scans all 128 slots, including free ones, and skips those whose ItemsUsed flag is 0.
            for (int index = 0; index < Items.Length; index++)
            {
                if (ItemsUsed[index] != 0)
                {
                    int val = Items[index].val;
                    // Items are only translated, never rotated or scaled.
                    Matrix World = Matrix.CreateTranslation(Items[index].position);
                    switch (Items[index].type)
                    {
                        case itemType.bonus:
                            // The sum of the triangle counts returned by each model is the
                            // method's result.
                            trianglesDrawn += bonusModels[val].Draw(World, shadowmap);
                            break;
                        case itemType.star:
                            trianglesDrawn += starModels[val].Draw(World, shadowmap);
                            break;
                        case itemType.weapon:
                            trianglesDrawn += weaponModels[val].Draw(World, shadowmap);
                            break;
                    }
                }
            }
            return trianglesDrawn;
        }
        /**************************************************************/
        public int DrawAlpha()
        {
            // Same slot scan and model choice as Draw, but for the models' alpha pass.
            int trianglesDrawn = 0;
            for (int index = 0; index < Items.Length; index++)
            {
                if (ItemsUsed[index] != 0)
                {
                    Matrix World = Matrix.CreateTranslation(Items[index].position);
                    int val = Items[index].val;
                    switch (Items[index].type)
                    {
                        case itemType.bonus:
                            trianglesDrawn += bonusModels[val].DrawAlpha(World);
                            break;
                        case itemType.star:
                            trianglesDrawn += starModels[val].DrawAlpha(World);
                            break;
                        case itemType.weapon:
                            trianglesDrawn += weaponModels[val].DrawAlpha(World);
                            break;
                    }
                }
            }
            return trianglesDrawn;
        }
        /**************************************************************/
        public int DrawShadow()
        {
            // Same slot scan for the shadow pass. It takes no shadow map and uses only each item's
            // translation.
            int trianglesDrawn = 0;
            for (int index = 0; index < Items.Length; index++)
            {
                if (ItemsUsed[index] != 0)
                {
                    Matrix World = Matrix.CreateTranslation(Items[index].position);
                    int val = Items[index].val;
                    switch (Items[index].type)
                    {
                        case itemType.bonus:
                            trianglesDrawn += bonusModels[val].DrawShadow(World);
                            break;
                        case itemType.star:
                            trianglesDrawn += starModels[val].DrawShadow(World);
                            break;
                        case itemType.weapon:
                            trianglesDrawn += weaponModels[val].DrawShadow(World);
                            break;
                    }
                }
            }
            return trianglesDrawn;
        }
    }
}
