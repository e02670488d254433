/*
 * Holds an id and health pair, with a linear search that returns the first entry whose id matches,
 * or null if none does.
 */
using System.Collections.Generic;

namespace Pixel.Server.Clients.DogFight.Data
{
	public class Destructible
	{
		public int id;
		public int health;
		
		public Destructible(int ID, int Health)
		{
			id = ID;
			health = Health;
		}
		
		public static Destructible FindByID(ref List<Destructible> desList, int did)
		{
			foreach (Destructible des in desList)
			{
				if (des.id == did)
					return des;
			}
			return null;
		}
	}
}
