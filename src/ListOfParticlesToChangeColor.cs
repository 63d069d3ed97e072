/*
 * Gives every particle system in the list the same start colour; explosion and booster effects
 * call it to tint themselves in the colour of their fruit.
 */
using UnityEngine;

public class ListOfParticlesToChangeColor : MonoBehaviour
{
   public ParticleSystem[] ParticleSystems;

   public void SetUpColor(Color newColor)
   {
      if (ParticleSystems!=null&&ParticleSystems.Length>0)
      {
         for (int i = 0; i < ParticleSystems.Length; i++)
         {
            var main = ParticleSystems[i].main;
            main.startColor = newColor;
         }
      }
      
   }
}
