/*
 * Builds the level map from the SQLite tables and animates the player's progress on it. Start
 * reads progress from GameState, queries each star of the listed constellations in StarID order,
 * and spawns a point, number, objective stars and connecting lines for each plotted star. While it
 * reads, it records the map bounds and a star-field spot behind each completed line. Afterwards it
 * centres the map, limits the camera swipe, and runs at most one of the level-advance coroutine,
 * the constellation-switch coroutine or a delayed button re-enable. Every other method relies on
 * the levelMapPoints list, pingObj and the parent transform that Start fills in.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Mono.Data.Sqlite;
using DarkTonic.MasterAudio;

public class LevelMap : Singlet<LevelMap> {

	/// <summary>
	/// Array order matters: the enabling loop in Start stops at the newly unlocked entry, and the
	/// lock for entry i is placed at entry i+1's lockPosition.
	/// </summary>
	public Constellation[] constellations;

	/// <summary>
	/// Template that DisplayConstellationLock clones once per locked constellation and then hides.
	/// </summary>
	public Transform constellationLock;
    public GameObject constellationRevealFx;

	/// <summary>
	/// Its x and y seed cameraOffset; camera positions are worked out as world position minus this
	/// value, and Start subtracts the ping position from it before focusing.
	/// </summary>
	public Vector3 mapOffset;
	public Vector3 mapScale;

	/// <summary>
	/// The transforms from point to animatedStar are scene templates: Start clones them for every
	/// star and hides them once all copies are made.
	/// </summary>
	public Transform sky;
	public Transform point;
	public Transform levelNumber;
	public Transform line;
	public Transform completedLine;
	public Transform ping;
	public Transform pingClicked;
	public Transform shootingStarsParticles;
	public Transform emptyStar;
	public Transform fullStar;
	public Transform animatedStar;

	[HideInInspector]
	public Vector3 cameraOffset;

	public ParticleSystem starFieldParticles;

	//particle system main module
	private ParticleSystem.MainModule starFieldParticlesMM;
	public ParticleSystem fallingStars;
	public float starScale;
	public PaintAlpha starField;
	public Camera mapCamera;
	private Transform mapCameraTrans;
	public UIZoomWindow zoomController;
	public bool moveToNextLevel = false;
	public float moveToNextLevelSpeed = 1f;

	/// <summary>
	/// Set only at the end of Start, after the map and any animation coroutine have been set up.
	/// </summary>
	[HideInInspector]
	public bool initComplete = false;

	/// <summary>
	/// One entry per plotted star, in StarID order; indices in this list are what
	/// lastCompletedLevelIndex and activeLevelIndex hold.
	/// </summary>
	public List<LevelMapPoint> levelMapPoints = new List<LevelMapPoint>();
	LevelMapPoint lastLevelMapPoint = null;
	/// <summary>
	/// Both indices stay 0 when no star matches, so the coroutines then work on the first point.
	/// </summary>
	int lastCompletedLevelIndex = 0;
	int activeLevelIndex = 0;

	/// <summary>
	/// World position of the current level's star, or zero if none of the read rows is the current
	/// level.
	/// </summary>
	Vector3 pingPos = Vector3.zero;
	SQLite sql;
	/// <summary>
	/// Both IDs come from GameState; the advance animation runs only when they are equal, meaning
	/// the level just finished was the furthest one reached.
	/// </summary>
	int lastCompletedLevelID = 0;
	int highestCompletedLevelID = 0;
	Vector2 starSpacing;
	/// <summary>
	/// True when the highest completed level is some constellation's unlockLevel and an advance is
	/// pending.
	/// </summary>
	[HideInInspector]
	public bool switchConstellations = false;
	/// <summary>
	/// Set only with switchConstellations, and only when enough objectives are done for that
	/// constellation.
	/// </summary>
	[HideInInspector]
	public bool allowConstellationSwitching = false;

	Transform pingObj;
	/// <summary>
	/// The line leading into the current level; MoveToNextLevel grows it from zero length.
	/// </summary>
	Transform movingLineObject;
	/// <summary>
	/// Point of the current level; both coroutines rescale it and enable its collider when they
	/// finish.
	/// </summary>
	Transform movingLineTarget;
	int objectivesCompleted = 0;

    UISwipe mapCameraSwipe;
    /// <summary>
    /// Cached in Start and used as the parent of every spawned point, number, star and line.
    /// </summary>
    Transform transform;

    /// <summary>
    /// Called once at the end of Start, after initComplete is set.
    /// </summary>
    public Action OnInit;

    #region properties

    /// <summary>
    /// Requires Start to have assigned pingObj.
    /// </summary>
    public Vector3 focalPoint
    {
        get {
            return pingObj.position - cameraOffset;
        }
    }

    #endregion

    void Start () {

        transform = gameObject.transform;

        if( mapCamera == null ) {
            mapCamera = Camera.main;
        }

        mapCameraTrans = mapCamera.transform;

        if( zoomController == null ) {
            zoomController = FindObjectOfType<UIZoomWindow>();
        }

        mapCameraSwipe = mapCameraTrans.GetComponent<UISwipe>();

		// The fixed z of 10 is reused when Start rewrites mapOffset.z before focusing.
		cameraOffset = new Vector3( mapOffset.x, mapOffset.y, 10f );

        //get the highest level id
        lastCompletedLevelID = (int)Singlet<GameState>.Instance.lastCompletedLevelID;
		highestCompletedLevelID = (int)Singlet<GameState>.Instance.highestCompletedLevelID;
        // An advance is animated only when the last game finished a level and that level is also
        // the highest one completed.
        moveToNextLevel = ( (int)Singlet<GameState>.Instance.levelCompleted == 1 && lastCompletedLevelID == highestCompletedLevelID ); 

        objectivesCompleted = Singlet<GameState>.Instance.GetCompletedObjectivesCount();
		
		if( Debug.isDebugBuild ) { Debug.Log( "highestCompletedLevelID: " + highestCompletedLevelID + " lastCompletedLevelID: " + lastCompletedLevelID ); }

		// Builds the SQL IN list, upper-casing each ID and doubling single quotes; IDs a and b'c
		// give 'A','B''C'.
		string constellationIdString = string.Empty;
		for( int i = 0; i != constellations.Length; i++ ) {
			if( i != 0 ) { constellationIdString += ","; }
			constellationIdString += "'" + constellations[i].Id.ToUpper().Replace( "'", "''" ) + "'";
		}
		
		sql = SqlUtils.OpenDB();

        // Picks the lowest active, unfinished level; a result of 0 means no level is playable,
        // which turns the advance animation off.
        int currentLevelID = (int)sql.ExecuteScalar( "SELECT LevelID FROM Levels WHERE LevelActive = 1 AND LevelCompleted = 0 ORDER BY LevelID LIMIT 1" );
		if( currentLevelID == 0 ) {
			moveToNextLevel = false;
		}
		else {
			if( moveToNextLevel ) {
				// The first constellation whose unlockLevel equals the highest completed level
				// turns the advance into a switch, allowed only if enough objectives are done.
				for( int i = 0; i != constellations.Length; i++ ) {
                    if( constellations[i].unlockLevel == highestCompletedLevelID ) {
						switchConstellations = true;
						if( constellations[i].requiredObjectives <= objectivesCompleted ) {
							allowConstellationSwitching = true;
						}
						break;
					}
				}
			}
		}

		if( Debug.isDebugBuild ) { Debug.Log( "currentLevelID: " + currentLevelID ); }
		
		// Rows arrive in StarID order; each unbroken run of rows with an RA value becomes one
		// chain of linked stars.
		SqliteDataReader reader = sql.ExecuteQuery( "SELECT * FROM LevelsAndStars WHERE ConID IN (" + constellationIdString + ") ORDER BY StarID" );
        int linkedStars = 0;
        int levelsCompleted = 0;
        Vector3 tmpPos = Vector3.zero;
        Vector3 lastPos = tmpPos;
        int levelMapPointIndex = 0;
        Color pointColor = new Color();
		List<Vector4> starFieldSpots = new List<Vector4>();
		int levelId = 0;
        // The rectangle starts inverted, so the first star's Min and Max calls replace all four
        // edges.
        Rect starMapRect = new Rect( 100000f, 100000f, 0, 0 );
		starMapRect.xMax = -100000f;
		starMapRect.yMax = -100000f;
		// Objective stars sit in a row below their star: 0.22 apart horizontally and 0.2 down,
		// both times starScale.
		starSpacing = new Vector2( 0.22f * starScale, -0.2f * starScale );

		while( reader.Read() ) {
			if( reader.IsDBNull( reader.GetOrdinal( "LevelID" ) ) ) { levelId = 0; }
			else { levelId = reader.GetInt16( reader.GetOrdinal( "LevelID" ) ); }
            if( !reader.IsDBNull( reader.GetOrdinal("RA") ) ) {
                // RA is negated before scaling, so a higher RA places the star further left.
                tmpPos.x = -reader.GetFloat(reader.GetOrdinal("RA")) * mapScale.x;
                tmpPos.y = reader.GetFloat(reader.GetOrdinal("DEC")) * mapScale.y;
                tmpPos.z = mapScale.z;
                starMapRect.xMin = Mathf.Min(starMapRect.xMin, tmpPos.x);
                starMapRect.xMax = Mathf.Max(starMapRect.xMax, tmpPos.x);
                starMapRect.yMin = Mathf.Min(starMapRect.yMin, tmpPos.y);
                starMapRect.yMax = Mathf.Max(starMapRect.yMax, tmpPos.y);
				// Rows that are not plotted still widen the bounds and take part in line linking.
				if( reader.GetBoolean( reader.GetOrdinal("PlotStar") ) ) {
                    lastLevelMapPoint = new LevelMapPoint();
					
					lastLevelMapPoint.levelID = levelId;
					
					lastLevelMapPoint.point = Instantiate( point, tmpPos, Quaternion.identity ) as Transform;
					levelMapPoints.Add( lastLevelMapPoint );
					//assign the color
					lastLevelMapPoint.point.GetComponent<SpriteRenderer>().color = pointColor.FromArgb( reader.GetInt32( reader.GetOrdinal("StarColor") ) );

					// A level ID of 0 marks a plain star: no button, number or objective stars.
					if( levelId != 0 ) {
						if( reader.GetInt16( reader.GetOrdinal("LevelCompleted") ) != 0 ) {
							lastLevelMapPoint.status = LevelMapPointStatus.Complete;
                        }
						
                        Vector3 objectivesPos = Vector3.zero;
                        int levelObjectives = 0;
						if( !reader.IsDBNull( reader.GetOrdinal( "LevelObjectives" ) ) ) {
                            // One extra slot is added for the completion star itself. With
                            // LevelObjectives 2 and starScale 1 there are three stars at x offsets
                            // -0.22, 0 and +0.22, centred under the point.
                            levelObjectives = reader.GetInt16( reader.GetOrdinal( "LevelObjectives" ) ) + 1;
							objectivesPos = new Vector3( tmpPos.x - ( (levelObjectives-1) * starSpacing.x )/2f, tmpPos.y + starSpacing.y - 0.03f, tmpPos.z );
						}

						if( lastLevelMapPoint.status == LevelMapPointStatus.Complete ) {
							// Completed levels get a button sized by magnitude: MAG 2 gives the
							// point scale times 7 - 0.6 = 6.4.
							AddLevelButton( levelMapPointIndex, reader.GetString( reader.GetOrdinal("LevelFile") ), lastLevelMapPoint.point.localScale * ( 7f - reader.GetFloat( reader.GetOrdinal("MAG") ) * 0.3f ) );
							
							lastLevelMapPoint.number = Instantiate( levelNumber, ( tmpPos + new Vector3( 0f, 0f, - 0.1f ) ), Quaternion.identity ) as Transform;
							lastLevelMapPoint.number.GetComponent<MeshRenderer>().sortingOrder = 2;
							lastLevelMapPoint.number.GetComponent<TextMesh>().text = levelId.ToString();
							lastLevelMapPoint.number.SetParent( transform, true );
							
							// Clones the number just made, nudged by 0.007 right and down and
							// tinted 80% black, so it shows as a drop shadow.
							lastLevelMapPoint.number = Instantiate( lastLevelMapPoint.number, ( tmpPos + new Vector3( 0.007f, -0.007f, - 0.08f ) ), Quaternion.identity ) as Transform;
							lastLevelMapPoint.numberShadow = lastLevelMapPoint.number;
							lastLevelMapPoint.number.GetComponent<MeshRenderer>().sortingOrder = 2;
                            TextMesh numberText = lastLevelMapPoint.number.GetComponent<TextMesh>();
							numberText.text = levelId.ToString();
							numberText.color = new Color( 0f, 0f, 0f, 0.8f );
							lastLevelMapPoint.number.SetParent( transform, true );
							
							//get the objectives and show/animate them
							SqliteDataReader reader2 = sql.ExecuteQuery( "SELECT ObjectiveComplete FROM LevelObjectives WHERE LevelID = " + levelId );
                            lastLevelMapPoint.objectives = new Transform[levelObjectives];
                            for ( int o = 0; o < levelObjectives; o++ ) {
                                if ( o == 0 ) {
                                    // The just-finished level gets animated stars during an
                                    // advance so MoveToNextLevel can play their pop.
                                    if( moveToNextLevel && levelId == lastCompletedLevelID ) {
                                        lastLevelMapPoint.objectives[o] = Instantiate( animatedStar, new Vector3( objectivesPos.x + ( o * starSpacing.x ), objectivesPos.y, objectivesPos.z - 2f ), Quaternion.identity ) as Transform;
                                    }
                                    else {
                                        lastLevelMapPoint.objectives[o] = Instantiate( fullStar, new Vector3( objectivesPos.x + ( o * starSpacing.x ), objectivesPos.y, objectivesPos.z - 2f ), Quaternion.identity ) as Transform;
                                    }
                                }
                                else if( reader2.Read() ) {
                                    if ( reader2.GetBoolean(0) ) {
                                        
                                        if( moveToNextLevel && levelId == lastCompletedLevelID ) {
                                            lastLevelMapPoint.objectives[o] = Instantiate( animatedStar, new Vector3( objectivesPos.x + ( o * starSpacing.x ), objectivesPos.y, objectivesPos.z - 2f ), Quaternion.identity ) as Transform;
                                        }
                                        else {
                                            lastLevelMapPoint.objectives[o] = Instantiate( fullStar, new Vector3( objectivesPos.x + ( o * starSpacing.x ), objectivesPos.y, objectivesPos.z - 2f ), Quaternion.identity ) as Transform;
                                        }
                                    }
                                    else {
                                        lastLevelMapPoint.objectives[o] = Instantiate( emptyStar, new Vector3( objectivesPos.x + ( o * starSpacing.x ), objectivesPos.y, objectivesPos.z - 2f ), Quaternion.identity ) as Transform;
                                    }
                                }

                                // Null slots from running out of objective rows are skipped here.
                                if( lastLevelMapPoint.objectives[o] != null ) {
                                    lastLevelMapPoint.objectives[o].localScale *= starScale;
                                    lastLevelMapPoint.objectives[o].SetParent( transform, true );
                                }
                            }
                            reader2.Close();
                            reader2 = null;
                            
                            levelsCompleted++;
                        }
                        else if( levelId == currentLevelID ) { //display empty stars
                            
                            activeLevelIndex = levelMapPointIndex;
                            
                            Vector3 levelScale = lastLevelMapPoint.point.localScale;
                            // The point keeps its original scale only for an advance without a
                            // switch; MoveToNextLevel shrinks it to 0.5 at the end.
                            if (moveToNextLevel == false || switchConstellations == true) {
                                levelScale = new Vector3(0.5f, 0.5f, 1f);
                            }
                            AddLevelButton( levelMapPointIndex, reader.GetString( reader.GetOrdinal("LevelFile") ), levelScale );

                            lastLevelMapPoint.objectives = new Transform[levelObjectives];
							
							if( moveToNextLevel == true || switchConstellations == true ) {
								for ( int o = 0; o < levelObjectives; o++ ) {
									lastLevelMapPoint.objectives[o] = Instantiate( animatedStar, new Vector3( objectivesPos.x + ( o * starSpacing.x ), objectivesPos.y, objectivesPos.z - 2f ), Quaternion.identity ) as Transform;
									lastLevelMapPoint.objectives[o].localScale *= starScale;
									lastLevelMapPoint.objectives[o].SetParent( transform, true );
									lastLevelMapPoint.objectives[o].gameObject.SetActive( false );
								}
							}
							else {
								for ( int o = 0; o < levelObjectives; o++ ) {
									lastLevelMapPoint.objectives[o] = Instantiate( emptyStar, new Vector3( objectivesPos.x + ( o * starSpacing.x ), objectivesPos.y, objectivesPos.z - 2f ), Quaternion.identity ) as Transform;
									lastLevelMapPoint.objectives[o].localScale *= starScale;
									lastLevelMapPoint.objectives[o].SetParent( transform, true );
								}
							}
                        }
						// The current level's star becomes the ping position and the point the
						// advance animation draws toward.
						if( levelId == currentLevelID ) {
                            lastLevelMapPoint.status = LevelMapPointStatus.Active;
							pingPos = tmpPos;
							if( lastLevelMapPoint.status != LevelMapPointStatus.Complete ) {
								movingLineTarget = lastLevelMapPoint.point;
							}
						}
						else if( levelId == lastCompletedLevelID ) {
							lastCompletedLevelIndex = levelMapPointIndex;
						}
					}

					// Pushed 0.05 along -z before being parented to the map root.
					lastLevelMapPoint.point.localPosition -= new Vector3( 0f, 0f, 0.05f );
					lastLevelMapPoint.point.SetParent( transform, true );

                    levelMapPointIndex++;
                }
				
                if( linkedStars > 0 ) { //we need 2 stars to make a line
					// Line length is the distance times 10: stars 0.5 apart give a y scale of 5.
					Vector3 linkScale = line.localScale;
                    linkScale.x = 1f;
                    linkScale.y = Vector3.Distance( lastPos, tmpPos ) * 10;
                    linkScale.z = 1f;
					// The newest point is at levelMapPointIndex-1, so this is the point before it,
					// which owns the line.
					int prevIndex = levelMapPointIndex-2;
                    if( levelMapPoints[prevIndex].status == LevelMapPointStatus.Complete ) {
						// During an advance into an unfinished level, a plain line is also placed
						// under the completed line, so the grown line appears over it.
						if( moveToNextLevel && !switchConstellations && levelMapPoints[levelMapPointIndex-1].status != LevelMapPointStatus.Complete ) {
                            levelMapPoints[prevIndex].line = Instantiate(line, lastPos, Quaternion.identity) as Transform;
                            AlignLine(levelMapPoints[prevIndex].line, tmpPos, linkScale);
							levelMapPoints[prevIndex].line.SetParent(transform, true);
                        }
                        
                        levelMapPoints[prevIndex].line = Instantiate(completedLine, lastPos, Quaternion.identity) as Transform;

                        //store star field data
						starFieldSpots.Add( new Vector4( lastPos.x, lastPos.y, lastPos.z, linkScale.y * 0.25f ) );
					}
					else {
						levelMapPoints[prevIndex].line = Instantiate( line, lastPos, Quaternion.identity ) as Transform;
                    }
                    
                    //alignment must always occur after the link is instantiated
                    AlignLine( levelMapPoints[prevIndex].line, tmpPos, linkScale );
                    levelMapPoints[prevIndex].line.SetParent( transform, true );
					
					// The line that ends at the current unfinished level is the one the advance
					// animation grows.
					if( levelId == currentLevelID && lastLevelMapPoint.status != LevelMapPointStatus.Complete ) {
						if( Debug.isDebugBuild ) { Debug.Log( "assigning " + levelMapPoints[prevIndex].line.name + " movingLineObject ... levelID: " + levelId + " currentLevelID: " + currentLevelID + " levelCompleted: " + lastLevelMapPoint.status ); }
						movingLineObject = levelMapPoints[prevIndex].line;
					}
                }

                // lastPos and linkedStars advance for every row with an RA value, plotted or not.
                linkedStars++;
                lastPos = tmpPos;
            }
            else {
				// A row without RA ends the chain, so the next star does not link back across the
				// gap.
				linkedStars = 0;
            }
        }
		
		reader.Close();
		reader = null;

		//create the star field from the grabbed spots in the constellations
		CreateStarField( starFieldSpots.ToArray(), 30 );

		pingObj = ping;
        pingObj.position = pingPos;
		
		//enable the constellations that have been completed
		for( int i2 = 0; i2 != constellations.Length; i2++ ) {
            // Constellations already unlocked are shown; when a switch is pending the loop stops
            // at the new one, leaving it and any later entries for SwitchConstellation.
            if( constellations[i2].unlockLevel <= highestCompletedLevelID ) {
                //leave the newly-unlocked constellation
                if( constellations[i2].unlockLevel == highestCompletedLevelID && switchConstellations ) {
					break;
				}

				if( Debug.isDebugBuild ) { Debug.Log( "constellation id: " + constellations[i2].Id ); }
                if (constellations[i2].obj != null) {
                    constellations[i2].obj.SetActive(true);
                }
            }
		}
		
		// Moves the map root so the centre of the star bounds lands at the origin. Bounds from x
		// -4 with width 6 give radius 3 and x = 4 - 3 = 1, moving the centre -1 to 0.
		float radiusX = starMapRect.width/2f;
		float radiusY = starMapRect.height/2f;

		transform.localPosition = new Vector3( -starMapRect.xMin - radiusX, -starMapRect.yMin - radiusY, -2f );

		// Swipe padding is a quarter of the ortho size, scaled by aspect for x, and triple below
		// the map. Ortho size 4 and aspect 1.5 give ±(radius+1.5) on x and -radius-3 to radius+1
		// on y.
		float cameraPadding = ( mapCamera.orthographicSize / 4f );
		float cameraPaddingX = cameraPadding * mapCamera.aspect;
		mapCameraSwipe.SetBounds( -radiusX - cameraPaddingX, radiusX + cameraPaddingX, -radiusY - ( cameraPadding * 3f ), radiusY + cameraPadding );

		if( Debug.isDebugBuild ) { Debug.Log( "****** moveToNextLevel: " + moveToNextLevel + " switchConstellations: " + switchConstellations + " allowConstellationSwitching: " + allowConstellationSwitching ); }

		if( switchConstellations ) {
			// A switch replaces the advance animation, so its flag is cleared before either
			// branch.
			moveToNextLevel = false;

			if( allowConstellationSwitching ) {
				StartCoroutine( SwitchConstellation( movingLineTarget ) );
			}
			else {
				// Without enough objectives to switch, the ping moves to the newest completed
				// level in these constellations that still has unfinished objectives, found by its
				// button's level name.
				SqliteDataReader reader2 = sql.ExecuteQuery( "SELECT LevelFile FROM LevelsAndStars ls WHERE ls.LevelCompleted > 0 AND ls.ConID IN (" + constellationIdString + ") AND ls.LevelObjectives > (SELECT COUNT(LevelID) FROM LevelObjectives lo WHERE lo.LevelID = ls.LevelID AND lo.ObjectiveComplete = 1) ORDER BY ls.LevelID DESC LIMIT 1" );
                if ( reader2.Read() ) {
                    String levelFile = reader2.GetString(0);
					for( int j = 0; j < levelMapPoints.Count; j++ ) {
						if( levelMapPoints[j].button != null && levelMapPoints[j].button.levelName == levelFile ) {
							pingObj.position = levelMapPoints[j].point.position;
							break;
						}
					}
                }
				
				reader2.Close();
				reader2 = null;
			}
		}
		else if( moveToNextLevel ) {
			StartCoroutine( MoveToNextLevel( movingLineTarget, movingLineObject ) );
		}
		else if( Singlet<GameState>.Instance.levelingUp ) {
			DisableLevelButtons();
			Invoke( "EnableLevelButtons", 9f );
		}

		// Focuses now when no coroutine will move the camera, or when an advance has no line to
		// follow.
		if( ( !moveToNextLevel && !switchConstellations ) ||
			( moveToNextLevel && movingLineObject == null ) ) {
			
			mapOffset -= pingObj.position;
			mapOffset.z = cameraOffset.z;
			zoomController.FocusOnPing( 1f );
		}
		
		DisplayConstellationLock();
		
		// Templates are hidden only after all clones have been made.
		point.gameObject.SetActive( false );
		line.gameObject.SetActive( false );
		levelNumber.gameObject.SetActive( false );
		completedLine.gameObject.SetActive( false );
		emptyStar.gameObject.SetActive( false );
		fullStar.gameObject.SetActive( false );
		animatedStar.gameObject.SetActive( false );

		if( fallingStars != null ) {
			ParticleSystem.EmissionModule em = fallingStars.emission;
			
			// Few completed levels thin the falling stars: base rate 10 with 4 levels gives 10 ×
			// 1/5 = 2. Past twice the base rate, a random fraction of the base rate is used.
			if( levelsCompleted <= ( em.rateOverTime.constant * 2f ) ) {
				em.rateOverTimeMultiplier = em.rateOverTime.constant * ( 1f / ( levelsCompleted+1 ) );
			}
			else {
				em.rateOverTimeMultiplier = em.rateOverTime.constant * UnityEngine.Random.Range( 0f, 1f );
			}
		}

		initComplete = true;
		
		// A StartLevel notification hides the ping through StartLevel.
		NotificationCenter.DefaultCenter.AddObserver( this, "StartLevel" );

        if (OnInit != null) {
            OnInit();
        }

	}

	/// <summary>
	/// Turns a placed point into a clickable level button linked to the camera swipe. The collider
	/// radius is divided by the new x scale, so its world radius stays 0.2: at scale 0.5 the radius
	/// becomes 0.4.
	/// </summary>
	void AddLevelButton( int levelMapPointIndex, string buttonName, Vector3 buttonScale ) {

		Transform levelMapPoint = levelMapPoints[levelMapPointIndex].point;
		levelMapPoint.gameObject.layer = Layers.UI;
		GameObject pointContainer = levelMapPoint.gameObject;
		
		SphereCollider buttonCollider = pointContainer.AddComponent<SphereCollider>();
		buttonCollider.radius = 0.2f;
		
		UILevelButton levelButton = pointContainer.AddComponent<UILevelButton>();
		levelButton.levelName = buttonName;
		levelButton.buttonCollider = buttonCollider;
		
		UISwipeWindow swipeWindow = pointContainer.AddComponent<UISwipeWindow>();
		swipeWindow.swipe = mapCameraSwipe;
		

		levelMapPoints[levelMapPointIndex].button = levelButton;
		
		levelMapPoint.localScale = buttonScale;
		buttonCollider.radius /= levelMapPoint.localScale.x;
	}

    /// <summary>
    /// Scales the line first, then LookAt points local z at the target and the +90° turn about
    /// local x swings local y onto that direction, so the length held in scale.y runs from the
    /// line's position to the target.
    /// </summary>
    void AlignLine(Transform obj, Vector3 targetPos, Vector3 scale) {
        obj.localScale = scale;

        obj.LookAt(targetPos, -Vector3.forward);

        obj.Rotate(new Vector3(90, 0, 0), Space.Self);
    }

	/// <summary>
	/// Animates the advance. It pops the stars of the just-finished level, then grows the line
	/// toward the current level while the camera follows. Finally it shows the ping, shrinks the
	/// target point to 0.5, and reveals its hidden stars one by one. Buttons stay off until the
	/// end.
	/// </summary>
	IEnumerator MoveToNextLevel( Transform targetObj, Transform lineObj ) {
		DisableLevelButtons();
		TogglePing( false );
		
		Vector3 scale = Vector3.one;
		float step = 0f;
		Vector3 objPos = Vector3.zero;
		Vector3 targetPos = objPos;
		Vector3 camStartPos = objPos;
		Vector3 camEndPos = objPos;
		
		if( lineObj != null ) {
			scale = lineObj.localScale;
			// The line starts at zero length and the full scale is kept so growth can stop there.
			lineObj.localScale = new Vector3( scale.x, 0, scale.z );
			
			step = moveToNextLevelSpeed * Time.deltaTime;
			objPos = lineObj.position;
			targetPos = new Vector3( targetObj.position.x, targetObj.position.y, objPos.z );

			// Camera positions are the line's start and end minus mapOffset, keeping the camera's
			// own z.
			camStartPos = new Vector3( objPos.x, objPos.y, mapCameraTrans.localPosition.z ) - mapOffset;
			camEndPos = new Vector3( targetPos.x, targetPos.y, mapCameraTrans.localPosition.z ) - mapOffset;
			mapCameraTrans.localPosition = camStartPos;
		}
		
		yield return Yielders.Get( 1f );

		//play the star animations here
		foreach( Transform icon in levelMapPoints[lastCompletedLevelIndex].objectives ) {
            Animator iconAnim = icon.GetComponent<Animator>();
            if (iconAnim != null) {
                iconAnim.Play("starPop");
                yield return Yielders.Get(0.3f);
            }
		}

		if( lineObj != null ) {
			yield return Yielders.Get( 0.3f );
			
			Transform shootingStars = Instantiate( shootingStarsParticles, objPos, Quaternion.LookRotation( ( targetPos - objPos ) * -1f ) ) as Transform;
			
			Transform leaderPoint = Instantiate( point, objPos, Quaternion.identity ) as Transform;
			
			ParticleSystem leaderParticles = shootingStars.GetComponent<ParticleSystem>();
			
			ParticleSystem.EmissionModule em = leaderParticles.emission;
			
			// step rises by speed × deltaTime each frame, so the line is full once step reaches 1;
			// at speed 1 this takes about one second. The particles and leader point follow the
			// same step.
			while( lineObj.localScale.y < scale.y ) {
				step += moveToNextLevelSpeed * Time.deltaTime;
				leaderPoint.localPosition = shootingStars.localPosition = Vector3.Lerp( objPos, targetPos, step );
				lineObj.localScale = new Vector3( scale.x, step * scale.y, scale.z );
				
				mapCameraTrans.localPosition = Vector3.Lerp( camStartPos, camEndPos, step );
				yield return null;
			}
			
			// Emission stops but the shooting-star object stays in the scene.
			em.rateOverTimeMultiplier = 0f;
		}

		// While levelling up, 7 more seconds pass before the ping returns.
		if( Singlet<GameState>.Instance.levelingUp ) { yield return Yielders.Get( 7f ); }

		TogglePing( true );
		yield return Yielders.Get( 0.1f );
		targetObj.localScale = new Vector3( 0.5f, 0.5f, 1f );
        targetObj.gameObject.GetComponent<SphereCollider>().enabled = true;
		yield return Yielders.Get( 0.2f );

		// These are the animated stars Start created hidden for the current level.
		foreach( Transform icon in levelMapPoints[activeLevelIndex].objectives ) {
			icon.gameObject.SetActive( true );
			yield return Yielders.Get( 0.3f );
		}
		
		moveToNextLevel = false;
		// Also turns the ping on again and refocuses the camera through TogglePing.
		EnableLevelButtons();
	}

	/// <summary>
	/// Reveals the newly unlocked constellation. It waits out levelling up, eases the camera to
	/// below the constellation while zooming out, fades the sprite in, and plays the reveal effect
	/// and sound. It then returns to the ping and finishes like MoveToNextLevel.
	/// </summary>
	IEnumerator SwitchConstellation( Transform targetObj ) {

		if( Debug.isDebugBuild ) { Debug.Log( "WAITING TO SWITCH CONSTELLATIONS" ); }

		DisableLevelButtons();
		TogglePing( false );
		
		while( Singlet<GameState>.Instance.levelingUp ) { yield return null; }

		int constIndex = 0;
		// Matches the same rule Start used; index 0 is kept if nothing matches.
		for( int i = 0; i != constellations.Length; i++ ) {
            if (constellations[i].unlockLevel == highestCompletedLevelID)
            {
                constIndex = i;
                break;
            }
		}

        GameObject constGo = constellations[constIndex].obj;
		SpriteRenderer constImage = constGo.GetComponent<SpriteRenderer>();
		constGo.SetActive( true );
		Color endColor = constImage.color;
		// The sprite's own colour is the fade target; only alpha starts at 0.
		Color startColor = new Color( endColor.r, endColor.g, endColor.b, 0f );
		constImage.color = startColor;
		
		yield return Yielders.Get( 1f );

		float t = 0f;
		float easeTime = 0f;
		float transDuration = 2f;
		Camera mapCam = mapCameraTrans.GetComponent<Camera>();
		float startOrthoSize = mapCam.orthographicSize;
		Vector3 camPos = mapCameraTrans.localPosition;
		// The camera target sits 1.5 times the starting ortho size below the constellation.
		Vector3 camDestPos = constellations[constIndex].obj.transform.position + new Vector3( 0f, -( startOrthoSize + startOrthoSize/2f ), 0f );
		camDestPos.z = camPos.z;
		
		while( t < 1f ) {

			// t covers 0 to 1 over transDuration seconds, and the eased value drives both the move
			// and the zoom to zoomController.maxOrthoSize.
			easeTime = Utils.Ease( t, EaseType.InOut );
			mapCameraTrans.localPosition = Vector3.Lerp( camPos, camDestPos, easeTime ); 
			mapCam.orthographicSize = Mathf.Lerp( startOrthoSize, zoomController.maxOrthoSize, easeTime );
			zoomController.AdjustFallingStars();

			t += Time.deltaTime / transDuration;
			yield return null;
		}
		
		constellationRevealFx.transform.localPosition = constellations[constIndex].obj.transform.localPosition;
		constellationRevealFx.SetActive( true );
        if (!string.IsNullOrEmpty(constellations[constIndex].revealSoundFx)) {
            MasterAudio.PlaySoundAndForget(constellations[constIndex].revealSoundFx);
        }

		t = 0f;
		transDuration = 1f;
		while( t < 1f ) {
			constImage.color = Color.Lerp( startColor, endColor, t );

			t += Time.deltaTime / transDuration;
			yield return null;
		}
		
		// Levelling up may have started during the reveal, so it is waited out again.
		while( Singlet<GameState>.Instance.levelingUp ) { yield return null; }
		
		yield return Yielders.Get( 1.5f );

		zoomController.FocusOnPing( 1.5f );
		
		//play the star animations here
		foreach( Transform icon in levelMapPoints[lastCompletedLevelIndex].objectives ) {
            Animator iconAnim = icon.GetComponent<Animator>();
            if (iconAnim != null) {
                iconAnim.Play("starPop");
                yield return Yielders.Get(0.3f);
            }
		}
		
		TogglePing( true );
		yield return Yielders.Get( 0.1f );
		targetObj.localScale = new Vector3( 0.5f, 0.5f, 1f );

        targetObj.gameObject.GetComponent<SphereCollider>().enabled = true;
		
		yield return Yielders.Get( 0.2f );

		foreach( Transform icon in levelMapPoints[activeLevelIndex].objectives ) {
			icon.gameObject.SetActive( true );
			yield return Yielders.Get( 0.3f );
		}

		switchConstellations = false;
		EnableLevelButtons();
	}

	/// <summary>
	/// Gives each star a random colour with channels from 0.5 to 1, written only where StarColor is
	/// still 0, then saves the database. It reassigns the shared sql field.
	/// </summary>
	void AssignColorToStars() {
		sql = SqlUtils.OpenDB();
		SqliteDataReader reader = sql.ExecuteQuery( "SELECT StarID FROM Stars" );
		Color pointColor = new Color();
		while( reader.Read() ) {
			pointColor.r = UnityEngine.Random.Range( 0.5f, 1f );
			pointColor.g = UnityEngine.Random.Range( 0.5f, 1f );
			pointColor.b = UnityEngine.Random.Range( 0.5f, 1f );
			pointColor.a = 1f;
			
			sql.ExecuteNonQuery( "UPDATE Stars SET StarColor = " + pointColor.ToArgb() + " WHERE StarID = " + reader.GetInt16(0) + " AND StarColor = 0" );
		}
		
		reader.Close();
		reader = null;
		SqlUtils.SaveDB();
	}

	/// <summary>
	/// Each spot's x, y and z is a centre and w a radius; it gets (int)(particlesPerRadius × w)
	/// particles, emitted in one batch and then placed. posIndex moves each spot's particles into
	/// its own slice of the array.
	/// </summary>
	void CreateStarField( Vector4[] posAndRadius, int particlesPerRadius = 10 ) {
		if( starFieldParticles != null ) {

			Vector3 offset;
			int posIndex = 0;
			int particleCount = 0;
			int totalSpots = 0;
			
			foreach( Vector4 pr in posAndRadius ) {
				totalSpots += (int)( particlesPerRadius * pr.w );
			}

			starFieldParticlesMM = starFieldParticles.main;
			ParticleSystem.Particle[] particles = new ParticleSystem.Particle[ totalSpots ];
			starFieldParticles.Emit( totalSpots );
			starFieldParticles.GetParticles( particles );
			
			foreach( Vector4 pr in posAndRadius ) {
				particleCount = (int)( particlesPerRadius * pr.w );
				for( int j = 0; j < particleCount; j++ ) {
					offset = UnityEngine.Random.insideUnitSphere;
					// Offsets with x below -0.5 have x multiplied by a random value in [-1, 0],
					// flipping them onto the positive side: -0.8 × -0.5 gives 0.4.
					if( offset.x < -0.5 ) {
						offset = Vector3.Scale( offset, new Vector3( UnityEngine.Random.Range( -1f, 0f ), 1f, 1f ) );
					}
					
					offset *= pr.w;
					particles[ posIndex + j].position = new Vector3( pr.x, pr.y, pr.z ) + offset;

					// Rotation and size are random up to the main module's constant start values,
					// with size at least 0.01.
					particles[ posIndex + j].rotation = UnityEngine.Random.Range( 0, starFieldParticlesMM.startRotation.constant );
					particles[ posIndex + j].startSize = UnityEngine.Random.Range( 0.01f, starFieldParticlesMM.startSize.constant );
				}
				
				posIndex += particleCount;
			}
			
			starFieldParticles.SetParticles( particles, totalSpots );
		}
	}

	/// <summary>
	/// For each constellation but the last whose required objectives exceed those done, places a
	/// lock at the next constellation's lockPosition showing that count. Parenting comes first, so
	/// lockPosition is local to the map root.
	/// </summary>
	public void DisplayConstellationLock() {
		if( constellations.Length > 1 ) {
			for( int i = 0; i < constellations.Length-1; i++ ) {
				if( constellations[i].requiredObjectives > objectivesCompleted ) {
					Transform lockObj = Instantiate( constellationLock ) as Transform;
					lockObj.SetParent( transform );
					lockObj.localPosition = constellations[i+1].lockPosition;
					lockObj.GetChild(0).GetComponent<TextMesh>().text = constellations[i].requiredObjectives.ToString();
				}
			}
		}
		
		constellationLock.gameObject.SetActive( false );
	}

	void StartLevel() {
		TogglePing( false );
	}

	/// <summary>
	/// Buttons are reached through their Behaviour so points without a button, which hold null, are
	/// skipped.
	/// </summary>
	public void EnableLevelButtons() {
		Behaviour level;
		for( int i = 0; i < levelMapPoints.Count; i++ ) {
			level = levelMapPoints[i].button as Behaviour;
			if( level != null ) {
				level.enabled = true;
			}
		}
		TogglePing( true );
	}
	
	/// <summary>
	/// Also hides the ping, so callers need not do it.
	/// </summary>
	public void DisableLevelButtons() {
		Behaviour level;
		for( int i = 0; i < levelMapPoints.Count; i++ ) {
            level = levelMapPoints[i].button as Behaviour;
            if( level != null ) {
				level.enabled = false;
			}
		}
		TogglePing( false );
	}

	/// <summary>
	/// Does nothing to the ping before Start assigns it, but turning on always refocuses the zoom
	/// controller.
	/// </summary>
	public void TogglePing( bool on = true ) {
		if( pingObj != null ) {
            pingObj.gameObject.SetActive(on);
		}

		if( on ) {
			zoomController.FocusOnPing( 1f );
		}
	}

	/// <summary>
	/// Linear search by level ID; null if no plotted point has it.
	/// </summary>
	public LevelMapPoint GetLevelMapPoint( int levelId ) {
		for( int i = 0; i < levelMapPoints.Count; i++ ) {
			if( levelMapPoints[i].levelID == levelId ) {
				return levelMapPoints[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Returns -1 straight away when levelId exceeds the point count, without searching; with 12
	/// points, level 15 gives -1.
	/// </summary>
	public int GetLevelMapPointIndex( int levelId ) {
		int count = levelMapPoints.Count;
		if( levelId <= count ) {
			for( int i = 0; i < count; i++ ) {
				if( levelMapPoints[i].levelID == levelId ) {
					return i;
				}
			}
		}
		return -1;
	}

	[Serializable()]
	public class Constellation {
		public string Id;
		public string Name;
        public GameObject obj;
        public int unlockLevel;
		public int requiredObjectives;
		public Vector3 lockPosition;
		public string revealSoundFx;
	}

}
