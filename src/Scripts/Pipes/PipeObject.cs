/*
 * A mutable record for one object travelling through pipes, read and written by the pipe classes.
 */
using System;
using Rewired;
using UnityEngine;

namespace PipeSystem
{
    public class PipeObject
    {
        internal GameObject actualGameObject;
        
        internal Transform cameraTransform;
        internal Transform metaballPlaneTransform;
        
        internal GameObject representation;
        /// <summary>
        /// A null controller makes PipeJunction route by exitDirection instead of stick input.
        /// </summary>
        internal Player controller;

        internal int pipeIndex;
        internal float position;
        internal float lastMovement;
        internal bool enteredFromExit;
        internal bool exitNextUpdate;

        internal bool animationFinished;

        internal Vector2 exitDirection;
        
        /// <summary>
        /// PipeEnemy subscribes here to learn when its trip ends.
        /// </summary>
        public Action ExitedPipeAction;
    }
}
