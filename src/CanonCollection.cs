namespace CYLATO
{
    //my class for bullet effect
    public sealed class CanonCollection
    {
        //this object will house our bullet pool
        private readonly Pool<canon2> bullets = new Pool<canon2>(10,
                                                                delegate(canon2 t)
                                                                {
                                                                    return t.IsActive;
                                                                });

        //method to add new bullets
        public canon2 Create(Microsoft.Xna.Framework.Vector3 pos, Microsoft.Xna.Framework.Vector3 vel,int pindex)
        {
            //we'll lock the bullets for thread safety
            lock (bullets)
            {
                //whenever we create a new bullet, we look at the manager, and
                //grab the next bullet that's not in use.  We do this rather than constantly creating and deleting bullets in memory,
                //which hurts perf and causes memory fragmentation
                canon2 temp = bullets.New();
                //this makes the call that resets the state of the bullet and readies it for use
                temp.Reset(pos, vel, pindex);
                //returns this bullet back to the calling method
                return temp;
            }
        }

        //method to update our CanonCollection
        public void Update(Microsoft.Xna.Framework.GameTime gameTime)
        {
            lock (bullets)
            {
                for (var i = 0; i < bullets.ValidCount; i++)
                {
                    //this calls the update method of each bullet
                    bullets[i].Update(gameTime);
                }
                bullets.CleanUp();
            }
        }
    }
}
