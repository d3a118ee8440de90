/*
 * Contract for the graphic side of a machine: collision tests on visible groups or a point,
 * turning VisibleObject descriptions into displayed objects with part offsets, adding and removing
 * those objects, reading pose and ground contact, and acting on the world.
 */
using System;
using GraphicIO;
using System.Windows;

namespace MachineDefinition
{
    public interface IGraphicMachine
    {
        bool intersects(object[] firstVisible, object[] secondVisible);
        bool intersects(object[] firstVisible, Point point);
        object[] convertToVisible(VisibleObject[] oneVisibleGroup, out Point[] relativePositionOfParts);
        void addVisible(object[] visibleGroup);
        void removeVisible(object[] visibleGroup);
        /// <summary>
        /// VisibleInWorld.update calls this with each part's absolute position and rotation centre,
        /// derived from getPosition and getRotation.
        /// </summary>
        void updateVisible(VisibleGroupInWorldInfo visiblesInfo);

        System.Windows.Point getPosition();
        System.Windows.Point getCenterShapePosition();
        double getRotation();
        bool standsOnGround();
        bool verticallyFlipped();
        bool horizontallyFlipped();

        /// <summary>
        /// Metoda pro nastavení aktuální zrechy fyzikálního stroje pro svoji grafickou představu
        /// </summary>
        /// <param name="setTo">Identifikátor </param>
        void setPicture(int setTo);
        void destroySelf();

        void addMachine(Guid id, int positionX, int positionY, int direction, int force);
        void move(int direction, int force);
        void push(int direction, int force);
        void reportError(string error);
    }
}
