using UnityEngine;
 using UnityEngine.UI;
 
 /// <summary>
 /// Alternates background images on active children, set once at Start.
 /// </summary>
 public class ToggleOptionBackgroundImage : MonoBehaviour
 {
     void Start()
     {
         int nextEnabled = 1;
 
         foreach (Transform t in transform)
         // Loops through all transforms as a C# IEnumerable. It automatically detects the immediate child transforms.
         {
             // Inactive children and children without an Image do not advance the alternation.
             // Active image children A, B and C come out on, off, on.
             if (t.gameObject.activeInHierarchy)
             // Checks if the given child is active in the hierarchy.
             {
                 Image im = t.GetComponent<Image>();
                 // Sets 'im' to the Image on t, if one exists.
                 if (im != null)
                 {
                     im.enabled = (nextEnabled == 1);
                     // Either enables or disables it depending on whether this image should have a background that shows.
                     nextEnabled = 1 - nextEnabled;
                     // Either changes it from 1 to 0 or from 0 to 1, so the next image alternates between enabled and disabled.
                 }
             }
         }
     }
 
     void Update()
     {
         
     }
 }
