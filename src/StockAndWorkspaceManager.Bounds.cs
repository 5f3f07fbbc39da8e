using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

// Part of the manager class that computes the bounds of a LED cloth collection
public partial class StockAndWorkspaceManager : MonoBehaviour {
	// Method to set the given bounds to the union of the bounds of the given LED clothes
	// Returns false, and leaves the bounds unchanged, when there is no cloth or when a cloth has no computed bounds yet.
	private Boolean ComputeBounds( ref Bounds Bounds, IEnumerable<LedCloth> LedClothObjects ) {
		List<LedCloth> LedClothObjectsList = LedClothObjects.ToList();
		if(LedClothObjectsList.Count == 0 || LedClothObjectsList.Any(LedClothObject => LedClothObject.Bounds.size == Vector3.zero)) {
			return false;
		}
		
		// Start from the first cloth, so that no origin point is added to the union
		Bounds NewBounds = LedClothObjectsList[0].Bounds;
		foreach(LedCloth LedClothObject in LedClothObjectsList) {
			NewBounds.Encapsulate( LedClothObject.Bounds );
		}
		Bounds = NewBounds;
		
		return true;
	}
}
