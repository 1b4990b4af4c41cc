/*
 * Keeps a map blip on one cop that shows how alert it is. Update creates the blip if it is
 * missing, sets its visibility from INI options and the cop's state, then sets the label, size and
 * color from Alert.Level. Flash alternates between a chosen color and the level color for a set
 * number of flashes, and Alert.Update cancels flashing on each tick.
 */
using GTA;

namespace ArrestWarrant
{
    public class AlertIndicator
    {
        private Cop cop;
        private Blip blip;
        private BlipColor blipFlashColor;
        private int numFlashes;
        public bool IsFlashing { get { return numFlashes > 0; } }

        public AlertIndicator(Cop c)
        {
            cop = c;
            if (Game.Exists(cop.Ped) && cop.Ped.isAliveAndWell) { Create(); Update(); }
        }
        public void Create()
        {
            // Deletes first, so an indicator holds at most one blip.
            Delete();
            blip = Blip.AddBlip(cop.Ped);
        }
        public void Delete()
        {
            if (Game.Exists(blip)) { blip.Delete(); }
        }
        public void Update()
        {
            if (!Game.Exists(cop.Ped) || !cop.Ped.isAliveAndWell) { return; }
            if (!Game.Exists(blip)) { Create(); }
            // Label, scale and color are set only when the blip is displayed.
            blip.Display = GetVisibility();
            if (blip.Display != BlipDisplay.Hidden)
            {
                blip.Name = GetLabel();
                blip.Scale = GetScale();
                blip.Color = GetColor();
            }
        }
        private string GetLabel()
        {
            return "Cop, " + cop.Alert.Level + "% alerted";
        }
        private float GetScale()
        {
            if (!cop.Ped.isSittingInVehicle()) { return Main.INI.AlertIndicatorSize_Foot; }
            else { return Main.INI.AlertIndicatorSize_Vehicle; }
        }
        public BlipColor GetColor()
        {
            // RED and above, YELLOW and above, above 0, and 0 or below each get their own color.
            if (cop.Alert.Level >= AlertLevel.RED) { return BlipColor.BountyHit; }
            else if (cop.Alert.Level >= AlertLevel.YELLOW) { return BlipColor.Yellow; }
            else if (cop.Alert.Level > 0) { return BlipColor.Blue; }
            else { return BlipColor.White; }
        }
        private BlipDisplay GetVisibility()
        {
            BlipDisplay visibility = BlipDisplay.Hidden;
            // A cop that exists but is neither alive-and-well nor dead loses its blip and stays
            // hidden. A passenger in a cop car is hidden as well.
            if (Game.Exists(cop.Ped) && !cop.Ped.isAliveAndWell && !cop.Ped.isDead) { Delete(); }
            else if (Game.Exists(blip))
            {
                if (cop.Ped.isInVehicle() && Game.Exists(cop.Car) && !Helpers.IsDriver(cop.Ped, cop.Car))
                { return BlipDisplay.Hidden; }
                
                if (Main.INI.AlertIndicatorsOnCops) { visibility = BlipDisplay.ArrowOnly; }
                // An investigating cop shows on the map whether or not it is seen. Other cops show
                // only while the player can see them.
                if (Main.INI.InvestigatingCopsAlwaysOnMap && cop.Investigation != null)
                {
                    if (visibility == BlipDisplay.ArrowOnly)
                    { return BlipDisplay.ArrowAndMap; }
                    else { return BlipDisplay.MapOnly; }
                }
                else if (Main.INI.AlertIndicatorsOnMap && Game.Exists(cop.Ped)
                     && Helpers.CanCharSeeChar(Main.PlayerPed, cop.Ped))
                { if (Main.INI.AlertIndicatorsOnCops) { visibility = BlipDisplay.ArrowAndMap; } else { visibility = BlipDisplay.MapOnly; } }
            }
            return visibility;
        }

        // Flash
        public void SetFlashes(BlipColor color, int count)
        {
            blipFlashColor = color;
            numFlashes = count;
        }
        public void StopFlashing()
        {
            numFlashes = 0;
        }
        public void Flash()
        {
            if (numFlashes == 0 || !Game.Exists(blip)) { return; }
            
            // One flash takes two calls: the first switches to the flash color, the second
            // restores the level color and counts the flash. A count of 3 takes 6 calls.
            if (blip.Color == GetColor())
            { blip.Color = blipFlashColor; }
            else { blip.Color = GetColor(); numFlashes--;}
        }
    }
}
