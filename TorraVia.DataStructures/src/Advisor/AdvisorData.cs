/*
 * Checks advisor rules against the main dataset, turns the results into warning lines for the
 * user, and also holds the rules themselves: top-level conditions plus folders of conditions. A
 * full scan first reports blocks taller than a flagged maximum height, then evaluates each
 * top-level condition, then each folder's conditions. Each evaluation clears and refills result
 * lists on the condition and its subconditions: matching IDs, measured values, and which
 * subcondition matched. Those lists therefore describe only the latest scan. Save writes
 * conditions before folders, and Load reads both back from an AdvisorData element.
 */
using System;
using System.Collections.Specialized;
using System.Xml;

using System.Text;
using System.Collections.Generic;

using TorraVia.DataStructures.Blocks;


namespace TorraVia.DataStructures.Advisor
{
	public class AdvisorData {
		
		public AdvisorFolderCollectionData	AdvisorFolders;
		public AdvisorConditionCollectionData	AdvisorConditions;
		
		/// <summary>
		/// IDs of blocks that failed the maximum-height check in the latest scan. The dataset-wide
		/// GetWarningStringCollection rebuilds it on every call, and Copy does not copy it.
		/// </summary>
		public List<long>		MaxHeightWarningIDs;



        public AdvisorData() {
            AdvisorFolders		= new AdvisorFolderCollectionData();
            AdvisorConditions	= new AdvisorConditionCollectionData();				
            MaxHeightWarningIDs = new List<long>();
		}

		/// <summary>
		/// Clears the advisor collection
		/// </summary>
		/// <remarks>Introduced for closing the collection</remarks>
		public void Clear()
		{
			// MaxHeightWarningIDs is left unchanged here; only the next scan resets it.
			AdvisorConditions.Clear();
			AdvisorFolders.Clear();
		}
		
		/// <summary>
		/// Both collections are copied deeply into the target's existing collection objects, which
		/// the collection Copy methods clear first.
		/// </summary>
		public static void Copy(AdvisorData fromAdvisorData, AdvisorData toAdvisorData) {
			AdvisorFolderCollectionData.Copy(fromAdvisorData.AdvisorFolders, toAdvisorData.AdvisorFolders);
			AdvisorConditionCollectionData.Copy(fromAdvisorData.AdvisorConditions, toAdvisorData.AdvisorConditions);
		}
		
		public StringCollection GetWarningStringCollection(MainDataStructure mainData) {
            StringCollection tempWarnings   = new StringCollection();
            StringBuilder tempWarningString = new StringBuilder(); 

            MaxHeightWarningIDs.Clear(); 

            // Maximum height warning near the beginning so it doesn't get cut off
            int errorCount = 0;
            for (int i = 0; i <= mainData.Blocks.Count - 1; i++)
            {
                // Only perimeter terraced, perimeter mixed-use and building blocks are checked,
                // and only when their isMaxHeight flag is set. Example: MaxHeight 12 and Height 15
                // with the flag set add the block; Height 12 does not.
                if (mainData.Blocks[i].Type == BlockData.BlockTypes.PerimeterTerraced || mainData.Blocks[i].Type == BlockData.BlockTypes.PerimeterMixedUse || mainData.Blocks[i].Type == BlockData.BlockTypes.Building)
                {
                    if (mainData.Blocks[i].MaxHeight < mainData.Blocks[i].Height && mainData.Blocks[i].isMaxHeight)
                    {
                        MaxHeightWarningIDs.Add(mainData.Blocks[i].ID); 
                        // The first name is appended on its own and later names with a leading
                        // comma, so blocks A and B read "A, B". The count then picks the singular
                        // or plural wording below.
                        if (errorCount == 0)
                        {
                            tempWarningString.Append(mainData.Blocks[i].Name);
                        }
                        else 
                        {
                            tempWarningString.Append(", " + mainData.Blocks[i].Name);
                        }
                        errorCount++;
                    }
                }
            }

            if (errorCount > 0)
            {
                if (errorCount > 1)
                {
                    tempWarnings.Add("Warning: Max. Height exceeded in blocks: " + tempWarningString.ToString() + ".");
                }
                else 
                {
                    tempWarnings.Add("Warning: Max. Height exceeded in block " + tempWarningString.ToString() + ".");
                }
            }

            // A condition adds a line only when its evaluation returned some text.
            for (int i = 0; i <= this.AdvisorConditions.Count - 1; i++) {

				tempWarningString = GetWarningStringCollection(mainData, this.AdvisorConditions[i]);
				if (tempWarningString.Length > 0) {
					tempWarnings.Add(tempWarningString.ToString());
				}

				
			}

			for (int i = 0; i <= this.AdvisorFolders.Count - 1; i++) {
				// Folder conditions are scanned whether or not the folder itself is enabled. Each
				// condition's own isEnabled flag is still checked in the per-condition method.
				if (AdvisorFolders[i].AdvisorConditions != null) {
					for (int j = 0; j <= AdvisorFolders[i].AdvisorConditions.Count - 1; j++) {

						tempWarningString = GetWarningStringCollection(mainData, AdvisorFolders[i].AdvisorConditions[j]);
						if (tempWarningString.Length > 0) {
							tempWarnings.Add(tempWarningString.ToString());
						}


					}
				}
			}

			return tempWarnings;
		}

		/// <summary>
		/// Returns a string containing warnings if applicable.
		/// </summary>
		/// <param name="mainData">A reference to the main TorraVia dataset</param>
		/// <param name="aCondition">The condition to check.</param>
		/// <returns>An empty string builder if the condition is satisfied.</returns>
		public StringBuilder GetWarningStringCollection(MainDataStructure mainData, AdvisorConditionData aCondition) {
            // Text for this one condition. It stays empty unless at least one block or route is
            // named.
            StringBuilder tempWarnings = new StringBuilder();
            StringBuilder blockNames = new StringBuilder(); 

			double tempValue;
			double tempValue2;
			double tempValue3;

            // Index of the last subcondition that passed for the current item, or -1 if no
            // subcondition was evaluated. It is stored for each matching item in
            // iSubconditionViolated, alongside BlockIDs or RouteIDs.
            int subconditionViolated = -1; 

            // Results from the previous scan are cleared on the condition and on every
            // subcondition before anything is evaluated, so a disabled condition ends the scan
            // with empty lists.
            aCondition.BlockIDs.Clear();
            aCondition.BlockValues.Clear(); 
		    aCondition.RouteIDs.Clear();
		    aCondition.RouteValues.Clear(); 
		    aCondition.iSubconditionViolated.Clear();

            if (aCondition.AdvisorConditions != null)
            {
                for (int i = 0; i <= aCondition.AdvisorConditions.Count - 1; i++)
                {
                    aCondition.AdvisorConditions[i].BlockIDs.Clear();
                    aCondition.AdvisorConditions[i].BlockValues.Clear();
                    aCondition.AdvisorConditions[i].RouteIDs.Clear();
                    aCondition.AdvisorConditions[i].RouteValues.Clear();
                    aCondition.AdvisorConditions[i].iSubconditionViolated.Clear(); 
                }
            }

            int blockCount = 0;
            int routeCount = 0; 

           

			// Conditions whose trigger is a block variable scan blocks. All other conditions scan
			// routes, using the same threshold logic.
			if (aCondition.isEnabled) {
				if (AdvisorConditionData.isConditionBlock(aCondition.TriggerVariable)) {

					for (int i = 0; i <= mainData.Blocks.Count - 1; i++) {
                        
						// A block is tested when its type matches or the condition accepts any
						// block type. Its group or its phase must also be marked to show advisor
						// results.
						if (mainData.Blocks[i].Type == aCondition.BlockType || aCondition.isAnyBlock) {
							if (mainData.Groups.GetGroupFromID(mainData.Blocks[i].GroupID).isAdvisorShown || mainData.Phases.GetPhaseFromID(mainData.Blocks[i].PhaseID).isAdvisorShown) {
								tempValue = AdvisorConditionData.GetBlockValue(aCondition.TriggerVariable, mainData.Blocks[i], mainData.Settings);
                                subconditionViolated = -1;

								bool exceeded = false;
                                // && binds tighter than ||, so a maximum flags values above
                                // TriggerValue and a minimum flags values below it. Example: a
                                // maximum of 20 flags 25 but not 20; a minimum of 20 flags 15.
                                if (aCondition.isMax && (tempValue > aCondition.TriggerValue) || aCondition.isMax == false && (tempValue < aCondition.TriggerValue)) {
									exceeded = true;
								}

								// Tweak - stop advisor complaining about block depth for blocks that have none.
								if (aCondition.TriggerVariable == AdvisorConditionData.AdvisorTriggerVariable.BlockDepth && mainData.Blocks[i].Type != TorraVia.DataStructures.Blocks.BlockData.BlockTypes.PerimeterMixedUse && mainData.Blocks[i].Type != TorraVia.DataStructures.Blocks.BlockData.BlockTypes.PerimeterTerraced) {
									exceeded = false;
								}

                                // Basement and storey counts are never flagged on open-space
                                // blocks.
                                if (aCondition.TriggerVariable == AdvisorConditionData.AdvisorTriggerVariable.NoBasements || aCondition.TriggerVariable == AdvisorConditionData.AdvisorTriggerVariable.NoStoreys)
                                {
                                    if (mainData.Blocks[i].Type == BlockData.BlockTypes.OpenSpace)
                                    {
                                        exceeded = false; 
                                    }
                                }
                                
                                if (exceeded) {

                                    // Subconditions are combined with AND. Each block-variable
                                    // subcondition must also be out of range. The first one that
                                    // is not ends the loop with exceeded false, and the block is
                                    // dropped. Route-variable subconditions are skipped here, so
                                    // if a condition has only those, the main test alone decides.
                                    if (aCondition.AdvisorConditions != null) {
                                        for (int j = 0; j <= aCondition.AdvisorConditions.Count - 1; j++) {
                                            if (AdvisorConditionData.isConditionBlock(aCondition.AdvisorConditions[j].TriggerVariable)) {

                                                exceeded = false; // assume not exceeded until there are actually exceeded...

                                                tempValue2 = AdvisorConditionData.GetBlockValue(aCondition.AdvisorConditions[j].TriggerVariable, mainData.Blocks[i], mainData.Settings);

                                                if (aCondition.AdvisorConditions[j].isMax && (tempValue2 > aCondition.AdvisorConditions[j].TriggerValue) || aCondition.AdvisorConditions[j].isMax == false && (tempValue2 < aCondition.AdvisorConditions[j].TriggerValue)) {
                                                    exceeded = true;
                                                }

                                                // Tweak - stop advisor complaining about block depth for blocks that have none.
                                                if (aCondition.AdvisorConditions[j].TriggerVariable == AdvisorConditionData.AdvisorTriggerVariable.BlockDepth && mainData.Blocks[i].Type != TorraVia.DataStructures.Blocks.BlockData.BlockTypes.PerimeterMixedUse && mainData.Blocks[i].Type != TorraVia.DataStructures.Blocks.BlockData.BlockTypes.PerimeterTerraced) {
                                                    exceeded = false;
                                                }

                                                if (aCondition.AdvisorConditions[j].TriggerVariable == AdvisorConditionData.AdvisorTriggerVariable.NoBasements || aCondition.AdvisorConditions[j].TriggerVariable == AdvisorConditionData.AdvisorTriggerVariable.NoStoreys)
                                                {
                                                    if (mainData.Blocks[i].Type == BlockData.BlockTypes.OpenSpace)
                                                    {
                                                        exceeded = false;
                                                    }
                                                }

                                                if (exceeded == false)
                                                {
                                                    break;
                                                }
                                                else 
                                                {

                                                    // A subcondition records the block as soon as it
                                                    // passes. This happens even if a later subcondition
                                                    // then fails and the parent does not record the
                                                    // block.
                                                    aCondition.AdvisorConditions[j].BlockIDs.Add(mainData.Blocks[i].ID);
                                                    aCondition.AdvisorConditions[j].BlockValues.Add(tempValue2);
                                                    subconditionViolated = j;        

                                                }


                                            }
                                        }
                                    }



									if (exceeded) {

                                        aCondition.BlockIDs.Add(mainData.Blocks[i].ID);
                                        aCondition.BlockValues.Add(tempValue);
                                        aCondition.iSubconditionViolated.Add(subconditionViolated); 

										// Names are added while the text is shorter than 250
										// characters. Once it reaches that length, ",..." is
										// appended and the block loop stops, so later blocks are
										// neither named nor added to BlockIDs.
										if (blockNames.Length < 250) {
											if (blockCount == 0) {
												blockNames.Append(mainData.Blocks[i].Name);
											} else {
												blockNames.Append(", " + mainData.Blocks[i].Name);
											}
											blockCount++;
										} else {
											blockNames.Append(",...");
											break;
										}
									}
								}
							}
						}
					} // BLOCK LOOP END

					// Example: two named blocks A and B give "Advisor: ", then the condition's
					// description, then " in blocks A, B.".
					if (blockCount > 0) {
						tempWarnings.Append("Advisor: " + aCondition.GetDescription());
						if (blockCount > 1) {
							tempWarnings.Append(" in blocks " + blockNames.ToString() + ".");
						} else {
							tempWarnings.Append(" in block " + blockNames.ToString() + ".");
						}
					}
				} else {
					for (int i = 0; i <= mainData.Routes.Count - 1; i++) {

						// Routes have no type filter; only the group-or-phase visibility check
						// applies.
						if (mainData.Groups.GetGroupFromID(mainData.Routes[i].GroupID).isAdvisorShown || mainData.Phases.GetPhaseFromID(mainData.Routes[i].PhaseID).isAdvisorShown) {

							tempValue = AdvisorConditionData.GetRouteValue(aCondition.TriggerVariable, mainData.Routes[i], mainData);
                            subconditionViolated = -1;

							bool exceeded = false;
                            if (aCondition.isMax && (tempValue > aCondition.TriggerValue) || aCondition.isMax == false && (tempValue < aCondition.TriggerValue)) {
								exceeded = true;
							}

							if (exceeded) {

                                if (aCondition.AdvisorConditions != null) {
                                    for (int j = 0; j <= aCondition.AdvisorConditions.Count - 1; j++) {
                                        // Only route-variable subconditions apply to routes. They
                                        // use the same AND combination and early exit as for
                                        // blocks.
                                        if (AdvisorConditionData.isConditionBlock(aCondition.AdvisorConditions[j].TriggerVariable) == false) {

                                            exceeded = false; // assume not exceeded until there are actually exceeded...

                                            tempValue3 = AdvisorConditionData.GetRouteValue(aCondition.AdvisorConditions[j].TriggerVariable, mainData.Routes[i], mainData);

                                            if (aCondition.AdvisorConditions[j].isMax && (tempValue3 > aCondition.AdvisorConditions[j].TriggerValue) || aCondition.AdvisorConditions[j].isMax == false && (tempValue3 < aCondition.AdvisorConditions[j].TriggerValue)) {
                                                exceeded = true;
                                            }

                                            if (exceeded == false)
                                            {
                                                break;
                                            }
                                            else
                                            {

                                                aCondition.AdvisorConditions[j].RouteIDs.Add(mainData.Routes[i].ID);
                                                aCondition.AdvisorConditions[j].RouteValues.Add(tempValue3);
                                                subconditionViolated = j; 

                                            }
                                        }
                                    }
								}

    
    							if (exceeded) {

                                    aCondition.RouteIDs.Add(mainData.Routes[i].ID);
                                    aCondition.RouteValues.Add(tempValue);
                                    aCondition.iSubconditionViolated.Add(subconditionViolated);

	    							// Route names share the blockNames builder and its
	    							// 250-character cap.
	    							if (blockNames.Length < 250) {
										if (routeCount == 0) {
											blockNames.Append(mainData.Routes[i].Name);
										} else {
											blockNames.Append(", " + mainData.Routes[i].Name);
										}
										routeCount++;
									} else {
										blockNames.Append(",...");
										break;
									}

	    						}
							}
						}
					}

					if (routeCount > 0) {
						tempWarnings.Append("Advisor: " + aCondition.GetDescription());
						if (routeCount > 1) {
							tempWarnings.Append(" in routes " + blockNames.ToString() + ".");
						} else {
							tempWarnings.Append(" in route " + blockNames.ToString() + ".");
						}
					}
				}
			}
			// Empty when the condition is disabled or nothing matched.
			return tempWarnings;
		}

		public void Save(XmlTextWriter writer) {
			writer.WriteStartElement("AdvisorData");

			// Conditions are written before folders. Load picks sections by element name, so it
			// does not rely on this order.
			this.AdvisorConditions.Save(writer, "AdvisorConditionData");
			this.AdvisorFolders.Save(writer);

			writer.WriteEndElement();
		}

		public void Load(XmlReader reader) {
			this.AdvisorConditions.Clear(); // required for undo
			this.AdvisorFolders.Clear();

			// Limiting the reader to the subtree keeps the scan inside this AdvisorData element.
			reader = reader.ReadSubtree();

			while (reader.Read()) {
				if (reader.NodeType == XmlNodeType.Element) {
					switch (reader.Name) {
						case "AdvisorConditionCollectionData":
							this.AdvisorConditions.Load(reader, "AdvisorConditionData");
							break;
						// The folder loader reads through its own subtree, so the condition
						// collections nested inside folders are consumed there and do not reach
						// the first case above.
						case "AdvisorFolderCollectionData":
							this.AdvisorFolders.Load(reader);
							break;
					}
				}
			}
		}




	}
}
