/*
 * Tutorial step that brings back the port ship or plays the board vehicle's first appearance with
 * the configured Rewards. It completes at once when the entity is missing or its vehicle is
 * already available, and otherwise on the vehicle's onReturn.
 */
using UnityEngine;
using Mimenia.SDK;
using Mimenia.SDK.Tutorial;
using Mimenia.SDK.Items;

public class TutorialActionStartShip : TutorialAction
{
    public const string Name = "Misc/StartVehicle";

    public enum Kind
    {
        Port,
        Board,
    }
    public Kind DeskType;

    public Item[] Rewards;

    protected override void Begin()
    {
        switch(DeskType)
        {
            case Kind.Port:
                {
                    var port = Player.Current.Entities.GetEntity<EntityPort>();
                    if(port == null)
                        Debug.Log("Port is not found!");
                    else
                    {
                        // ForceStart speeds up the port's ship. The step then completes at once if
                        // the port is available, and otherwise waits for the ship's return.
                        port.ForceStart();
                        if(port.IsAvailible)
                            Complete();
                        else
                            port.Ship.onReturn += Complete;
                        return;
                    }
                }
                break;
            case Kind.Board:
                {
                    var board = Player.Current.Entities.GetEntity<EntityBoard>();
                    if(board == null)
                        Debug.Log("Board is not found!");
                    else
                    {
					// Фейковый первый запуск корабля
					board.PlayFirstApperance(Rewards);
                        if(board.Vehicle.available)
                            Complete();
                        else
                        {
                            board.Vehicle.onReturn += Complete;
                        }
                        return;
                    }
                }
                break;
        }
        // Reached only when the entity was not found, so the step still finishes.
        Complete();
    }
}
