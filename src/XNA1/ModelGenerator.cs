/*
 * Runs an XNA game loop that draws into a drawing surface owned by a Windows Forms MainForm and
 * turns keyboard and mouse input into view changes and commands for one Scanner3D instance. Each
 * Update reads the keyboard, then the mouse, then asks the scanner to refresh its live profile.
 * Each Draw rebuilds the view and world matrices from the shared angle, scale and offset fields,
 * then draws the axes, every stored profile in Memory in yellow, the live profile in green and a
 * text overlay with the robot pose. Reads of Memory and ActualProfile are bracketed by the
 * scanner's lock and unlock calls. Alt key chords start robot paths, recompute stored data with
 * small offsets, run a brute-force correlation search, save or load data and jog the robot.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using System.Windows.Forms;

using Keys = Microsoft.Xna.Framework.Input.Keys;
using ButtonState = Microsoft.Xna.Framework.Input.ButtonState;

namespace XNA1
{
    /// <summary>
    /// This is the main type for your XNA program, override methods and member declarations in this class
    /// </summary>
    public class ModelGenerator : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Line colours for the three axis lines built in the constructor, one per axis so X, Y and
        /// Z can be told apart.
        /// </summary>
        readonly Color COLOR_AXES_X = Color.White;
        readonly Color COLOR_AXES_Y = Color.Blue;
        readonly Color COLOR_AXES_Z = Color.Red;
        /// <summary>
        /// COLOR_ACTUALDATA colours the live profile in Draw and COLOR_TEXT the overlay text;
        /// stored memory is drawn in yellow instead.
        /// </summary>
        readonly Color COLOR_ACTUALDATA = Color.Green;
        readonly Color COLOR_TEXT = Color.Green;

        /// <summary>
        /// Subtracted from every scan point in DrawPointList, so a point at (50, 490, 0) is drawn
        /// at the world origin where the axes meet; the trajectories built in ProcessKeyboard cross
        /// at X 50, Y 490, which with zero offsets is the camera's look-at point.
        /// </summary>
        readonly Vector3 ZEROPOINT = new Vector3(50, 490, 0); //this point will be the center of the model as seen on the screen


        /// <summary>
        /// Three line segments of length 6000 from the origin, built once in the constructor and
        /// drawn as a LineList; 6000 stays inside the 7000 far plane set in SetUpCamera.
        /// </summary>
        readonly VertexPositionColor[] axisVertices;
        GraphicsDeviceManager graphics;
        GraphicsDevice device;
        SpriteBatch spriteBatch;
        SpriteFont spriteFont;
        Effect effect;
        Matrix viewMatrix;
        Matrix projectionMatrix;
        Matrix worldMatrix;
        /// <summary>
        /// Scratch buffers rebuilt on every DrawPointList call, sized to the list being drawn.
        /// </summary>
        VertexPositionColor[] vertices;
        int[] indices;
        /// <summary>
        /// Window handle of the form's drawing control; graphics_PreparingDeviceSettings points the
        /// device at it so frames appear inside MainForm and not in the game window.
        /// </summary>
        IntPtr drawSurface;
        MainForm parentForm;
        Scanner3D scanner3D;

        //to display 3D objects
        public ModelGenerator(MainForm form)
        {
            // The GraphicsDeviceManager has to exist before Run creates the device, and
            // drawSurface has to be set before then because the PreparingDeviceSettings handler
            // reads it at device creation.
            Content.RootDirectory = "Content";

            graphics = new GraphicsDeviceManager(this);

            parentForm = form;
            drawSurface = form.getDrawSurface();

            // The scanner object is created here but only started in LoadContent through
            // Initialize, and stopped in UnloadContent through Terminate.
            scanner3D = new Scanner3D();
            scanner3D.OnPTPEnd += scanner3D_OnPTPEnd;

            graphics.PreparingDeviceSettings += graphics_PreparingDeviceSettings;
            // Whenever the game's own window becomes visible, ModelGenerator_VisibleChanged hides
            // it again, leaving MainForm's draw surface as the place output is seen.
            Control.FromHandle(this.Window.Handle).VisibleChanged += ModelGenerator_VisibleChanged;

            // Pairs of vertices form the three axis lines: indices 0-1 along X, 2-3 along Y, 4-5
            // along Z, each starting at the origin.
            axisVertices = new VertexPositionColor[6];
            axisVertices[0].Position = new Vector3(0, 0, 0);
            axisVertices[0].Color = COLOR_AXES_X;
            axisVertices[1].Position = new Vector3(6000, 0, 0);
            axisVertices[1].Color = COLOR_AXES_X;

            axisVertices[2].Position = new Vector3(0, 0, 0);
            axisVertices[2].Color = COLOR_AXES_Y;
            axisVertices[3].Position = new Vector3(0, 6000, 0);
            axisVertices[3].Color = COLOR_AXES_Y;

            axisVertices[4].Position = new Vector3(0, 0, 0);
            axisVertices[4].Color = COLOR_AXES_Z;
            axisVertices[5].Position = new Vector3(0, 0, 6000);
            axisVertices[5].Color = COLOR_AXES_Z;
        }
        //first init
        protected override void Initialize()
        {
            IsMouseVisible = true;

            // Back buffer size follows the parent form minus fixed margins; it is applied here
            // because SetUpCamera, reached through base.Initialize and LoadContent, reads the
            // viewport aspect ratio.
            graphics.PreferredBackBufferWidth = parentForm.Width - 207;
            graphics.PreferredBackBufferHeight = parentForm.Height - 65;
            graphics.IsFullScreen = false;
            graphics.ApplyChanges();

            Window.Title = "3D Scanner";

            // The following line increments the models by 100ms each frame
            // Therefore, the default is to update 10 times a second.
            this.TargetElapsedTime = TimeSpan.FromMilliseconds(100.0f);

            // XNA calls LoadContent from base.Initialize, so the device, font, effect and scanner
            // are ready only after this line.
            base.Initialize();
        }
        //load resources and 3D parameters and etc...
        protected override void LoadContent()
        {
            device = graphics.GraphicsDevice;

            spriteBatch = new SpriteBatch(GraphicsDevice);
            spriteFont = Content.Load<SpriteFont>("hudfont");

            // The effects content must provide a ColoredNoShading technique and xView, xProjection
            // and xWorld parameters, which Draw looks up by name.
            effect = Content.Load<Effect>("effects");

            SetUpCamera();

            // The scanner is started only after the device and camera are set up.
            scanner3D.Initialize();
        }
        //before termination (by user)
        protected override void UnloadContent()
        {
            // Shuts the scanner down when XNA unloads content, the counterpart of Initialize in
            // LoadContent.
            scanner3D.Terminate();
        }
        //handling mouse and keyboard input (controls)
        private void ProcessKeyboard(float timeDif)
        {
            // The keyboard state is sampled once and every key test below reads this snapshot, so
            // several keys held together all act in the same frame, in the order written.
            KeyboardState keyboardState = Keyboard.GetState();

            //shift -> move model
            if (keyboardState.IsKeyDown(Keys.LeftShift) || keyboardState.IsKeyDown(Keys.RightShift))
            {
                // timeDif is in seconds, so holding a key pans 40 units or turns 1 radian per
                // second; at the 100 ms step each frame pans 4 units or turns 0.1 radian.
                if (keyboardState.IsKeyDown(Keys.Left)) modelOffsetX += 40 * timeDif;
                if (keyboardState.IsKeyDown(Keys.Right)) modelOffsetX -= 40 * timeDif;
                if (keyboardState.IsKeyDown(Keys.Up)) modelOffsetZ += 40 * timeDif;
                if (keyboardState.IsKeyDown(Keys.Down)) modelOffsetZ -= 40 * timeDif;
            }
            //otherwise -> rotate model
            else
            {
                // Without Shift the arrows turn the model: Left and Right change modelAngleZ, Up
                // and Down modelAngleX, the same angles a mouse drag changes.
                if (keyboardState.IsKeyDown(Keys.Left)) modelAngleZ -= 1 * timeDif;
                if (keyboardState.IsKeyDown(Keys.Right)) modelAngleZ += 1 * timeDif;
                if (keyboardState.IsKeyDown(Keys.Up)) modelAngleX += 1 * timeDif;
                if (keyboardState.IsKeyDown(Keys.Down)) modelAngleX -= 1 * timeDif;
            }
            //alt -> special keys
            if (keyboardState.IsKeyDown(Keys.LeftAlt) || keyboardState.IsKeyDown(Keys.RightAlt))
            {
                #region zoom (Q and A), save profile (Enter), clear memory (Del), delete profile (Back), calibrate (C), crop to object (NumPad9)
                // ZoomIn and ZoomOut change modelScale by 0.15 per call; with the 400 ms pause at
                // the end of this method a held key steps about once per pause, not every frame.
                if (keyboardState.IsKeyDown(Keys.Q)) ZoomIn();
                if (keyboardState.IsKeyDown(Keys.A)) ZoomOut();
                
                if (keyboardState.IsKeyDown(Keys.Enter)) scanner3D.SaveProfile();
                if (keyboardState.IsKeyDown(Keys.Delete)) scanner3D.ClearMemory();
                if (keyboardState.IsKeyDown(Keys.Back)) scanner3D.DeleteProfile();
                if (keyboardState.IsKeyDown(Keys.C)) scanner3D.Calibrate();
                // CropToObject takes and returns a list, and its result replaces memoryProfile.
                if (keyboardState.IsKeyDown(Keys.NumPad9)) scanner3D.memoryProfile = scanner3D.CropToObject(scanner3D.memoryProfile);
                #endregion

                #region correlation calibration
                // Brute-force search over five offsets applied to the stored data, keeping the one
                // that gives the lowest ComputeCorrelation result between the two halves of
                // Memory.
                if (keyboardState.IsKeyDown(Keys.V)) //automatic correlation search
                {
                    //param
                    var points = new List<Scanner3D.TrajectoryPoint>();

                    // Path used for recomputation: a start point flagged false, Y from 538 down to
                    // 440 at X 50 (99 points), a point at X 0, Y 490 with the fourth value 90, X
                    // from 2 to 100 at Y 490 (99 points), then a return to the start, 201 points
                    // in all. NumPad5 and the F-key handlers build the same list.
                    points.Add(new Scanner3D.TrajectoryPoint(50, 540, 440, 0, 0, -90, false));
                    for (float y = 540 - 2; y >= 440; y--)
                        points.Add(new Scanner3D.TrajectoryPoint(50, y, 440, 0, 0, -90, true));
                    points.Add(new Scanner3D.TrajectoryPoint(0, 490, 440, 90, 0, -90, true));
                    for (float x = 2; x <= 100; x++)
                        points.Add(new Scanner3D.TrajectoryPoint(x, 490, 440, 90, 0, -90, true));
                    points.Add(new Scanner3D.TrajectoryPoint(50, 540, 440, 0, 0, -90, true));

                    //save default memory and calculate correlation
                    scanner3D.MemoryLock();
                    // Memory is copied under the lock so every trial below starts from the same
                    // unmodified data instead of stacking offsets from earlier trials.
                    var savedMemory = Extensions.Clone(scanner3D.Memory);
                    scanner3D.MemoryUnlock();

                    //try different coordinates (around the 0-mm-point)
                    float maxOffset = 3, step = 0.5f;
                    // Stays all zero if no trial beats float.MaxValue, for example when every
                    // correlation is NaN or infinite.
                    float[] bestConfig = new float[5];
                    float minCorrelation = float.MaxValue;
                    for (float x = 0 - maxOffset; x <= 0 + maxOffset; x += step)
                        for (float y = 0 - maxOffset; y <= 0 + maxOffset; y += step)
                            for (float z = 0 - maxOffset; z <= 0 + maxOffset; z += step)
                                for (float roll = 0 - maxOffset; roll <= 0 + maxOffset; roll += step)
                                    for (float pitch = 0 - maxOffset; pitch <= 0 + maxOffset; pitch += step)
                                    {
                                        //set memory again
                                        scanner3D.memoryProfile = Extensions.Clone(savedMemory);
                                        // The five search values go into the constructor in the
                                        // order z, 0, roll, y, pitch, x, so the loop variable
                                        // named x fills the sixth slot; bestConfig and the debug
                                        // lines list them as x, y, z, roll, pitch.
                                        scanner3D.RecalculateMemory(new Scanner3D.TrajectoryPoint(z, 0, roll, y, pitch, x, false), points);

                                        //calculate correlation
                                        scanner3D.MemoryLock();
                                        // Memory is split into a first and a second half of Count
                                        // / 2 entries each; with an odd count the last entry is in
                                        // neither, e.g. 5 entries give ranges 0-1 and 2-3.
                                        var memory1cropped = scanner3D.Memory.GetRange(0, scanner3D.Memory.Count / 2);
                                        var memory2cropped = scanner3D.Memory.GetRange(scanner3D.Memory.Count / 2, scanner3D.Memory.Count / 2);
                                        scanner3D.MemoryUnlock();
                                        memory1cropped = scanner3D.CropToObject(memory1cropped);
                                        memory2cropped = scanner3D.CropToObject(memory2cropped);
                                        // The second half is passed first; the comparison below
                                        // treats a lower value as better.
                                        float correlation = scanner3D.ComputeCorrelation(memory2cropped, memory1cropped);

                                        //evaluate
                                        Debug.WriteLine(x.ToString("F2") + " " + y.ToString("F2") + " " + z.ToString("F2") + " " + roll.ToString("F2") + " " + pitch.ToString("F2") + " " + correlation.ToString("F0"));
                                        // Strict less-than keeps the first trial that reaches a
                                        // minimum when later trials tie it.
                                        if (correlation < minCorrelation)
                                        {
                                            minCorrelation = correlation;
                                            bestConfig = new float[] { x, y, z, roll, pitch };
                                        }
                                    }

                    //write best configuration to output and show it
                    Debug.WriteLine("");
                    // After the loops memoryProfile holds the data from the last trial, where all
                    // five values are 3; the best configuration is only printed.
                    Debug.WriteLine("Best configuration:" + bestConfig[0].ToString("F2") + " " + bestConfig[1].ToString("F2") + " " + bestConfig[2].ToString("F2") + " " + bestConfig[3].ToString("F2") + " " + bestConfig[4].ToString("F2") + " " + minCorrelation.ToString("F0"));
                }
                // Prints the correlation of the current Memory without changing it, using the same
                // half split and cropping as the search.
                if (keyboardState.IsKeyDown(Keys.B)) //only output the correlation
                {
                    scanner3D.MemoryLock();
                    var memory1cropped = scanner3D.Memory.GetRange(0, scanner3D.Memory.Count / 2);
                    var memory2cropped = scanner3D.Memory.GetRange(scanner3D.Memory.Count / 2, scanner3D.Memory.Count / 2);
                    scanner3D.MemoryUnlock();
                    memory1cropped = scanner3D.CropToObject(memory1cropped);
                    memory2cropped = scanner3D.CropToObject(memory2cropped);
                    Debug.WriteLine("Corr: " + scanner3D.ComputeCorrelation(memory2cropped, memory1cropped));
                }
                #endregion

                #region manual correlation calibration
                // flush is rebuilt on every frame Alt is held, whether or not Y, X, N or M is
                // down; it is the same 201-point path as the V search.
                var flush = new List<Scanner3D.TrajectoryPoint>();
                flush.Add(new Scanner3D.TrajectoryPoint(50, 540, 440, 0, 0, -90, false));
                for (float y = 540 - 2; y >= 440; y--)
                    flush.Add(new Scanner3D.TrajectoryPoint(50, y, 440, 0, 0, -90, true));
                flush.Add(new Scanner3D.TrajectoryPoint(0, 490, 440, 90, 0, -90, true));
                for (float x = 2; x <= 100; x++)
                    flush.Add(new Scanner3D.TrajectoryPoint(x, 490, 440, 90, 0, -90, true));
                flush.Add(new Scanner3D.TrajectoryPoint(50, 540, 440, 0, 0, -90, true));

                // Y and X shift the fourth value by +0.1 and -0.1, N and M the fifth value, each
                // as one RecalculateMemory call per press.
                if (keyboardState.IsKeyDown(Keys.Y))
                    scanner3D.RecalculateMemory(new Scanner3D.TrajectoryPoint(0, 0, 0, 0.1f, 0, 0, false), flush);
                if (keyboardState.IsKeyDown(Keys.X))
                    scanner3D.RecalculateMemory(new Scanner3D.TrajectoryPoint(0, 0, 0, -0.1f, 0, 0, false), flush);
                if (keyboardState.IsKeyDown(Keys.N))
                    scanner3D.RecalculateMemory(new Scanner3D.TrajectoryPoint(0, 0, 0, 0, 0.1f, 0, false), flush);
                if (keyboardState.IsKeyDown(Keys.M))
                    scanner3D.RecalculateMemory(new Scanner3D.TrajectoryPoint(0, 0, 0, 0, -0.1f, 0, false), flush);

                // The NumPad keys send a path to the robot through GoPTP instead of recomputing
                // stored data; the OnPTPEnd handler below writes a debug line for it.
                if (keyboardState.IsKeyDown(Keys.NumPad1))
                {
                    var points = new List<Scanner3D.TrajectoryPoint>();
                    var step = 0.1f;
                    // Y falls from 540 to 510 in float steps of 0.1, about 300 points, since
                    // rounding in the repeated subtraction decides whether 510 itself is reached;
                    // a last point returns to Y 540.
                    for (float y = 540; y >= 510; y -= step)
                        points.Add(new Scanner3D.TrajectoryPoint(50, y, 440, 0, 0, -90, true));
                    points.Add(new Scanner3D.TrajectoryPoint(50, 540, 440, 0, 0, -90, true));
                    scanner3D.GoPTP(points);
                }
                if (keyboardState.IsKeyDown(Keys.NumPad2))
                {
                    var points = new List<Scanner3D.TrajectoryPoint>();
                    var step = 1.0f;
                    // Y from 540 down to 330 in steps of 1, 211 points, then back to 540.
                    for (float y = 540; y >= 330; y -= step)
                        points.Add(new Scanner3D.TrajectoryPoint(50, y, 440, 0, 0, -90, true));
                    points.Add(new Scanner3D.TrajectoryPoint(50, 540, 440, 0, 0, -90, true));
                    scanner3D.GoPTP(points);
                }
                if (keyboardState.IsKeyDown(Keys.NumPad3))
                {
                    var points = new List<Scanner3D.TrajectoryPoint>();
                    // step is an int here while the loop variables are float; the path is 100
                    // points down Y from 539 to 440, 101 points along X from 0 to 100 at Y 490,
                    // then the return, with only the first point flagged false.
                    var step = 1;
                    points.Add(new Scanner3D.TrajectoryPoint(50, 540, 440, 0, 0, -90, false));
                    for (float y = 540 - 1; y >= 440; y -= step)
                        points.Add(new Scanner3D.TrajectoryPoint(50, y, 440, 0, 0, -90, true));
                    for (float x = 0; x <= 100; x += step)
                        points.Add(new Scanner3D.TrajectoryPoint(x, 490, 440, 90, 0, -90, true));
                    points.Add(new Scanner3D.TrajectoryPoint(50, 540, 440, 0, 0, -90, true));
                    scanner3D.GoPTP(points);
                }
                if (keyboardState.IsKeyDown(Keys.NumPad4))
                {
                    var points = new List<Scanner3D.TrajectoryPoint>();
                    var step = 0.5f;
                    // 201 points from Y 540 to 440 in half steps, then the return to 540; 0.5 is
                    // exact in floating point so 440 is reached.
                    for (float y = 540; y >= 440; y -= step)
                        points.Add(new Scanner3D.TrajectoryPoint(50, y, 440, 0, 0, -90, true));
                    points.Add(new Scanner3D.TrajectoryPoint(50, 540, 440, 0, 0, -90, true));
                    scanner3D.GoPTP(points);
                }
                if (keyboardState.IsKeyDown(Keys.NumPad5))
                {

                    // Same 201-point path as the V search and the F-key handlers, here driven on
                    // the robot instead of used for recomputation.
                    var points = new List<Scanner3D.TrajectoryPoint>();
                    points.Add(new Scanner3D.TrajectoryPoint(50, 540, 440, 0, 0, -90, false));
                    for (float y = 540 - 2; y >= 440; y--)
                        points.Add(new Scanner3D.TrajectoryPoint(50, y, 440, 0, 0, -90, true));
                    points.Add(new Scanner3D.TrajectoryPoint(0, 490, 440, 90, 0, -90, true));
                    for (float x = 2; x <= 100; x++)
                        points.Add(new Scanner3D.TrajectoryPoint(x, 490, 440, 90, 0, -90, true));
                    points.Add(new Scanner3D.TrajectoryPoint(50, 540, 440, 0, 0, -90, true));
                    scanner3D.GoPTP(points);
                }
                #endregion

                #region save/load/show model
                // Modal file dialogs stop the game loop until closed; Cancel leaves the data
                // unchanged.
                if (keyboardState.IsKeyDown(Keys.S)) //input
                {
                    SaveFileDialog save = new SaveFileDialog();
                    if (save.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        scanner3D.SaveMemoryToFile(save.FileName);
                    }
                }
                if (keyboardState.IsKeyDown(Keys.W)) //input
                {
                    OpenFileDialog open = new OpenFileDialog();
                    if (open.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        scanner3D.LoadMemoryFromFile(open.FileName);
                    }
                }
                // ShowModel writes the data to a file and opens the separate viewer program on it.
                if (keyboardState.IsKeyDown(Keys.P))
                {
                    ShowModel();
                }
                #endregion

                #region move robot (relative)
                // Relative jogs of 10 per press: E/D, T/G and R/F change the fourth, fifth and
                // sixth values, U/J, I/K and O/L the first, second and third.
                if (keyboardState.IsKeyDown(Keys.E)) scanner3D.GoToDiff(0, 0, 0, 10, 0, 0);
                if (keyboardState.IsKeyDown(Keys.D)) scanner3D.GoToDiff(0, 0, 0, -10, 0, 0);
                if (keyboardState.IsKeyDown(Keys.R)) scanner3D.GoToDiff(0, 0, 0, 0, 0, 10);
                if (keyboardState.IsKeyDown(Keys.F)) scanner3D.GoToDiff(0, 0, 0, 0, 0, -10);
                if (keyboardState.IsKeyDown(Keys.T)) scanner3D.GoToDiff(0, 0, 0, 0, 10, 0);
                if (keyboardState.IsKeyDown(Keys.G)) scanner3D.GoToDiff(0, 0, 0, 0, -10, 0);
                if (keyboardState.IsKeyDown(Keys.U)) scanner3D.GoToDiff(10, 0, 0, 0, 0, 0);
                if (keyboardState.IsKeyDown(Keys.J)) scanner3D.GoToDiff(-10, 0, 0, 0, 0, 0);
                if (keyboardState.IsKeyDown(Keys.I)) scanner3D.GoToDiff(0, 10, 0, 0, 0, 0);
                if (keyboardState.IsKeyDown(Keys.K)) scanner3D.GoToDiff(0, -10, 0, 0, 0, 0);
                if (keyboardState.IsKeyDown(Keys.O)) scanner3D.GoToDiff(0, 0, 10, 0, 0, 0);
                if (keyboardState.IsKeyDown(Keys.L)) scanner3D.GoToDiff(0, 0, -10, 0, 0, 0);
                #endregion
            }

            //F5 -> reconnect
            if (keyboardState.IsKeyDown(Keys.F5))
            {
                // F5 works without Alt held, like the F-key handlers below.
                scanner3D.Reconnect();
            }

            #region robot control
            // F1-F4 and F9-F12 recompute stored data along the 201-point path with one value
            // changed: F1/F2 the sixth by ±0.1, F3/F4 the first by ±1, F9/F10 the second by ±1,
            // F11/F12 the third by ±1.
            if (keyboardState.IsKeyDown(Keys.F1))
            {
                //param
                var points = new List<Scanner3D.TrajectoryPoint>();

                points.Add(new Scanner3D.TrajectoryPoint(50, 540, 440, 0, 0, -90, false));
                for (float y = 540 - 2; y >= 440; y--)
                    points.Add(new Scanner3D.TrajectoryPoint(50, y, 440, 0, 0, -90, true));
                points.Add(new Scanner3D.TrajectoryPoint(0, 490, 440, 90, 0, -90, true));
                for (float x = 2; x <= 100; x++)
                    points.Add(new Scanner3D.TrajectoryPoint(x, 490, 440, 90, 0, -90, true));
                points.Add(new Scanner3D.TrajectoryPoint(50, 540, 440, 0, 0, -90, true));

                scanner3D.RecalculateMemory(new Scanner3D.TrajectoryPoint(0, 0, 0, 0, 0, 0.1f, false), points);
            }
            if (keyboardState.IsKeyDown(Keys.F2))
            {
                //param
                var points = new List<Scanner3D.TrajectoryPoint>();

                points.Add(new Scanner3D.TrajectoryPoint(50, 540, 440, 0, 0, -90, false));
                for (float y = 540 - 2; y >= 440; y--)
                    points.Add(new Scanner3D.TrajectoryPoint(50, y, 440, 0, 0, -90, true));
                points.Add(new Scanner3D.TrajectoryPoint(0, 490, 440, 90, 0, -90, true));
                for (float x = 2; x <= 100; x++)
                    points.Add(new Scanner3D.TrajectoryPoint(x, 490, 440, 90, 0, -90, true));
                points.Add(new Scanner3D.TrajectoryPoint(50, 540, 440, 0, 0, -90, true));

                scanner3D.RecalculateMemory(new Scanner3D.TrajectoryPoint(0, 0, 0, 0, 0, -0.1f, false), points);
            }
            if (keyboardState.IsKeyDown(Keys.F3))
            {
                //param
                var points = new List<Scanner3D.TrajectoryPoint>();

                points.Add(new Scanner3D.TrajectoryPoint(50, 540, 440, 0, 0, -90, false));
                for (float y = 540 - 2; y >= 440; y--)
                    points.Add(new Scanner3D.TrajectoryPoint(50, y, 440, 0, 0, -90, true));
                points.Add(new Scanner3D.TrajectoryPoint(0, 490, 440, 90, 0, -90, true));
                for (float x = 2; x <= 100; x++)
                    points.Add(new Scanner3D.TrajectoryPoint(x, 490, 440, 90, 0, -90, true));
                points.Add(new Scanner3D.TrajectoryPoint(50, 540, 440, 0, 0, -90, true));

                scanner3D.RecalculateMemory(new Scanner3D.TrajectoryPoint(1, 0, 0, 0, 0, 0, false), points);
            }
            if (keyboardState.IsKeyDown(Keys.F4))
            {
                //param
                var points = new List<Scanner3D.TrajectoryPoint>();

                points.Add(new Scanner3D.TrajectoryPoint(50, 540, 440, 0, 0, -90, false));
                for (float y = 540 - 2; y >= 440; y--)
                    points.Add(new Scanner3D.TrajectoryPoint(50, y, 440, 0, 0, -90, true));
                points.Add(new Scanner3D.TrajectoryPoint(0, 490, 440, 90, 0, -90, true));
                for (float x = 2; x <= 100; x++)
                    points.Add(new Scanner3D.TrajectoryPoint(x, 490, 440, 90, 0, -90, true));
                points.Add(new Scanner3D.TrajectoryPoint(50, 540, 440, 0, 0, -90, true));

                scanner3D.RecalculateMemory(new Scanner3D.TrajectoryPoint(-1, 0, 0, 0, 0, 0, false), points);
            }
            if (keyboardState.IsKeyDown(Keys.F9))
            {
                //param
                var points = new List<Scanner3D.TrajectoryPoint>();

                points.Add(new Scanner3D.TrajectoryPoint(50, 540, 440, 0, 0, -90, false));
                for (float y = 540 - 2; y >= 440; y--)
                    points.Add(new Scanner3D.TrajectoryPoint(50, y, 440, 0, 0, -90, true));
                points.Add(new Scanner3D.TrajectoryPoint(0, 490, 440, 90, 0, -90, true));
                for (float x = 2; x <= 100; x++)
                    points.Add(new Scanner3D.TrajectoryPoint(x, 490, 440, 90, 0, -90, true));
                points.Add(new Scanner3D.TrajectoryPoint(50, 540, 440, 0, 0, -90, true));

                scanner3D.RecalculateMemory(new Scanner3D.TrajectoryPoint(0, 1, 0, 0, 0, 0, false), points);
            }
            if (keyboardState.IsKeyDown(Keys.F10))
            {
                //param
                var points = new List<Scanner3D.TrajectoryPoint>();

                points.Add(new Scanner3D.TrajectoryPoint(50, 540, 440, 0, 0, -90, false));
                for (float y = 540 - 2; y >= 440; y--)
                    points.Add(new Scanner3D.TrajectoryPoint(50, y, 440, 0, 0, -90, true));
                points.Add(new Scanner3D.TrajectoryPoint(0, 490, 440, 90, 0, -90, true));
                for (float x = 2; x <= 100; x++)
                    points.Add(new Scanner3D.TrajectoryPoint(x, 490, 440, 90, 0, -90, true));
                points.Add(new Scanner3D.TrajectoryPoint(50, 540, 440, 0, 0, -90, true));

                scanner3D.RecalculateMemory(new Scanner3D.TrajectoryPoint(0, -1, 0, 0, 0, 0, false), points);
            }
            if (keyboardState.IsKeyDown(Keys.F11))
            {
                //param
                var points = new List<Scanner3D.TrajectoryPoint>();

                points.Add(new Scanner3D.TrajectoryPoint(50, 540, 440, 0, 0, -90, false));
                for (float y = 540 - 2; y >= 440; y--)
                    points.Add(new Scanner3D.TrajectoryPoint(50, y, 440, 0, 0, -90, true));
                points.Add(new Scanner3D.TrajectoryPoint(0, 490, 440, 90, 0, -90, true));
                for (float x = 2; x <= 100; x++)
                    points.Add(new Scanner3D.TrajectoryPoint(x, 490, 440, 90, 0, -90, true));
                points.Add(new Scanner3D.TrajectoryPoint(50, 540, 440, 0, 0, -90, true));

                scanner3D.RecalculateMemory(new Scanner3D.TrajectoryPoint(0, 0, 1, 0, 0, 0, false), points);
            }
            if (keyboardState.IsKeyDown(Keys.F12))
            {
                //param
                var points = new List<Scanner3D.TrajectoryPoint>();

                points.Add(new Scanner3D.TrajectoryPoint(50, 540, 440, 0, 0, -90, false));
                for (float y = 540 - 2; y >= 440; y--)
                    points.Add(new Scanner3D.TrajectoryPoint(50, y, 440, 0, 0, -90, true));
                points.Add(new Scanner3D.TrajectoryPoint(0, 490, 440, 90, 0, -90, true));
                for (float x = 2; x <= 100; x++)
                    points.Add(new Scanner3D.TrajectoryPoint(x, 490, 440, 90, 0, -90, true));
                points.Add(new Scanner3D.TrajectoryPoint(50, 540, 440, 0, 0, -90, true));

                scanner3D.RecalculateMemory(new Scanner3D.TrajectoryPoint(0, 0, -1, 0, 0, 0, false), points);
            }
            #endregion

            #region delay after command keys (not for arrows and shift)
            // Pauses 400 ms after any frame where keys are down but none is an arrow or Shift, so
            // a held command key repeats about every half second instead of every 100 ms frame;
            // Alt alone also pauses, while Alt with an arrow does not.
            if (Enumerable.Intersect(keyboardState.GetPressedKeys(), new Keys[] { Keys.Left, Keys.Right, Keys.Up, Keys.Down, Keys.LeftShift, Keys.RightShift }).Count() == 0 &&
                keyboardState.GetPressedKeys().Count() > 0)
            {
                Thread.Sleep(400);
            }
            #endregion
        }
        //mouse input (controls)
        private MouseState lastMouseState;
        /// <summary>
        /// Mouse input changes the view only while MainForm is the active form; lastMouseState is
        /// updated in every case so movement made while another window had focus is not applied
        /// later as one large jump.
        /// </summary>
        private void ProcessMouse(float timeDif)
        {
            MouseState mouseState = Mouse.GetState();

            if (Form.ActiveForm == parentForm) //if this form active (has focus)
            {
                // The keyboard is read again here so Shift decides between panning and turning
                // during a drag.
                KeyboardState keyb = Keyboard.GetState();

                //if left button down
                if (mouseState.LeftButton == ButtonState.Pressed && mouseState != lastMouseState)
                {
                    //shift -> move model
                    if (keyb.IsKeyDown(Keys.LeftShift) || keyb.IsKeyDown(Keys.RightShift))
                    {
                        // Pan is 0.25 units per pixel and dragging down lowers modelOffsetZ, e.g.
                        // a 40 pixel drag down changes it by -10.
                        modelOffsetX += 0.25f * (mouseState.X - lastMouseState.X);
                        modelOffsetZ -= 0.25f * (mouseState.Y - lastMouseState.Y);
                    }
                    //otherwise -> rotate model
                    else if (modelScale > 0)
                    {
                        // Rotation speed is divided by the zoom so that one pixel of drag turns
                        // the view less when zoomed in. At modelScale 0, which the clamps allow,
                        // nothing is shown and a drag turns nothing.
                        modelAngleZ += 0.005f / modelScale * (mouseState.X - lastMouseState.X);
                        // Example: with modelScale 2, a 100 pixel move turns 0.005 / 2 * 100 =
                        // 0.25 radian.
                        modelAngleX += 0.005f / modelScale * (mouseState.Y - lastMouseState.Y);
                    }
                }
                //value of mouse wheel in total
                modelScale += (mouseState.ScrollWheelValue - lastMouseState.ScrollWheelValue) / 1000.0f;
                // ScrollWheelValue is a running total, so the difference from the last frame is
                // this frame's scroll; one 120-unit wheel notch adds 0.12 to modelScale, clamped
                // at 0 as in ZoomOut.
                if (modelScale < 0) modelScale = 0;
            }

            lastMouseState = mouseState;
        }

        #region drawing
        private void DrawAxes()
        {
            // Draws the three axis lines from axisVertices, two vertices per line.
            device.DrawUserPrimitives(PrimitiveType.LineList, axisVertices, 0, 3, VertexPositionColor.VertexDeclaration);
        }

        //draw memory or actual profile (list of points)
        private void DrawPointList(List<Scanner3D.ScanPoint> pointList, Color color)
        {
            // Empty lists draw nothing. The list is split into LineStrip runs that break at any
            // point flagged Damaged, so no line is drawn across it; j marks where the current run
            // starts.
            if (pointList.Count > 0)
            {
                int j = 0;
                indices = new int[pointList.Count];
                // indices run 0 to n-1 and DrawUserIndexedPrimitives adds the vertex offset j, so
                // index k addresses vertex j + k.
                for (int i = 0; i < pointList.Count; i++) indices[i] = i;
                vertices = new VertexPositionColor[pointList.Count];
                for (int i = 0; i < pointList.Count; i++)
                {
                    // Shifting by ZEROPOINT places the scan's reference point at the world origin,
                    // where the axes start.
                    vertices[i].Position = pointList[i].Point - ZEROPOINT;
                    vertices[i].Color = color;

                    if (pointList[i].Damaged || i == pointList.Count - 1)
                    {
                        // A run is drawn only when it has at least two vertices; e.g. with j = 0
                        // and point 5 Damaged, vertices 0 to 4 are drawn as 4 line segments and
                        // the next run starts at 6.
                        if (i - j > 1)
                        {
                            device.DrawUserIndexedPrimitives(PrimitiveType.LineStrip, vertices, j, i - j, indices, 0, i - j - 1, VertexPositionColor.VertexDeclaration);
                        }
                        j = i + 1;
                    }
                }
            }
        }
        //draw stored memory
        private void DrawMemory()
        {
            // Memory holds several point lists, each drawn as its own set of strips between
            // MemoryLock and MemoryUnlock, as every read of Memory in this class is.
            scanner3D.MemoryLock();
            foreach (var pointList in scanner3D.Memory)
                DrawPointList(pointList, Color.Yellow);
            scanner3D.MemoryUnlock();
        }
        //draw top and bottom info text
        private void DrawOverlay(string headerText, string footText)
        {
            spriteBatch.Begin();

            spriteBatch.DrawString(spriteFont, headerText, new Vector2(5, 5), COLOR_TEXT);
            // The footer sits 20 pixels above the bottom of the back buffer height chosen in
            // Initialize.
            spriteBatch.DrawString(spriteFont, footText, new Vector2(5, graphics.PreferredBackBufferHeight - 20), COLOR_TEXT);

            spriteBatch.End();
        }
        #endregion

        //set 3D transformations of view (where we are looking from)
        private float modelAngleX = 0.7853982f;
        /// <summary>
        /// Starting view angles are in radians, modelAngleX π/4 and modelAngleZ 5π/4; modelScale 1
        /// is unzoomed and both offsets start at zero.
        /// </summary>
        private float modelAngleZ = 3.9269907f;
        private float modelScale = 1.0f;
        private float modelOffsetX = 0.0f;
        private float modelOffsetZ = 0.0f;
        private void SetUpCamera()
        {
            // 45 degree field of view with the viewport aspect ratio, near plane 1 and far plane
            // 7000 units; it is built once from LoadContent after the back buffer size is applied.
            projectionMatrix = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45.0f), device.Viewport.AspectRatio, 1.0f, 7000.0f);
        }
        //camera zoom
        public void ZoomIn()
        {
            // ZoomIn has no upper bound; ZoomOut and the mouse wheel clamp at 0.
            modelScale += 0.15f;
        }
        public void ZoomOut()
        {
            modelScale -= 0.15f;
            if (modelScale < 0) modelScale = 0;
        }
        //refresh parameters
        protected override void Update(GameTime gameTime)
        {
            // Get the total elapsed time since the last Update:
            float timeDif = (float)gameTime.ElapsedGameTime.TotalMilliseconds / 1000.0f;

            //process i/o
            ProcessKeyboard(timeDif);
            // timeDif is seconds since the last Update, 0.1 at the 100 ms target step; the
            // keyboard is read before the mouse and the live profile is refreshed after both.
            ProcessMouse(timeDif);

            //actualize robot state and do the scan
            scanner3D.UpdateActualProfile();

            base.Update(gameTime); // Continue base Update
        }
        //event handler - before drawing
        protected override void Draw(GameTime gameTime)
        {
            #region camera set
            //camera 200 units in front of the model, looking at the model offset
            Vector3 cameraPosition = new Vector3(0.0f, -200.0f, 0.0f);

            // The camera stays at (0, -200, 0) with Z up and aims at the negated pan offset, while
            // the world matrix below moves the model by the positive offset.
            Vector3 cameraLookat = new Vector3(-modelOffsetX, 0.0f, -modelOffsetZ);
            viewMatrix = Matrix.CreateLookAt(cameraPosition, cameraLookat, new Vector3(0.0f, 0.0f, 1.0f));

            // With XNA's row-vector matrices the product applies scale first, then the Z turn,
            // then the X turn, then the pan, so the model turns about the origin, which is
            // ZEROPOINT, before it is moved.
            worldMatrix = Matrix.CreateScale(modelScale);
            worldMatrix *= Matrix.CreateRotationZ(modelAngleZ);
            worldMatrix *= Matrix.CreateRotationX(modelAngleX);
            worldMatrix *= Matrix.CreateTranslation(modelOffsetX, 0.0f, modelOffsetZ);


            // Culling is off so strips show from any side; the state is set on every Draw because
            // the SpriteBatch in DrawOverlay replaces the device's rasterizer state.
            RasterizerState rasterizerState = new RasterizerState();
            rasterizerState.CullMode = CullMode.None;
            rasterizerState.FillMode = FillMode.Solid;
            device.RasterizerState = rasterizerState;
            #endregion

            effect.CurrentTechnique = effect.Techniques["ColoredNoShading"];
            effect.Parameters["xView"].SetValue(viewMatrix);
            effect.Parameters["xProjection"].SetValue(projectionMatrix);
            effect.Parameters["xWorld"].SetValue(worldMatrix);

            device.Clear(Color.Black);
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                DrawAxes();

                DrawMemory();

                // The live profile is read only between ActualProfileLock and ActualProfileUnlock,
                // in each pass of the technique.
                scanner3D.ActualProfileLock();
                DrawPointList(scanner3D.ActualProfile, COLOR_ACTUALDATA);
                scanner3D.ActualProfileUnlock();
            }

            //robot position and status text
            String headerText = "Robot position: X=" + scanner3D.X.ToString("F4", System.Globalization.CultureInfo.InvariantCulture) +
                ", Y=" + scanner3D.Y.ToString("F4", System.Globalization.CultureInfo.InvariantCulture) +
                ", Z=" + scanner3D.Z.ToString("F4", System.Globalization.CultureInfo.InvariantCulture) +
                ", U=" + scanner3D.U.ToString("F4", System.Globalization.CultureInfo.InvariantCulture) + " (roll)" +
                ", V=" + scanner3D.V.ToString("F4", System.Globalization.CultureInfo.InvariantCulture) + " (pitch)" +
                ", W=" + scanner3D.W.ToString("F4", System.Globalization.CultureInfo.InvariantCulture) + " (yaw)";
            // Pose values use the invariant culture so decimals print with a point whatever the
            // system locale; the footer adds the zero point and the scanner's OutputText.
            String footText = "Zero point: [" + ZEROPOINT.X + "," + ZEROPOINT.Y + "," + ZEROPOINT.Z + "]  " + scanner3D.OutputText;
            // The overlay is drawn after the 3D passes so the text lies on top.
            DrawOverlay(headerText, footText);

            base.Draw(gameTime); // Raises Update and Draw events
        }

        private void scanner3D_OnPTPEnd(object sender, EventArgs e)
        {
            // Handler for the scanner's OnPTPEnd event; it only writes to the debug output.
            Debug.WriteLine("3D Scanner: " + "PTP Finished");
        }

        private void ModelGenerator_VisibleChanged(object sender, EventArgs e)
        {
            // Hides the game window each time it turns visible, so only MainForm's surface shows
            // the frames.
            if (Control.FromHandle(this.Window.Handle).Visible)
                Control.FromHandle(this.Window.Handle).Visible = false;
        }

        private void graphics_PreparingDeviceSettings(object sender, PreparingDeviceSettingsEventArgs e)
        {
            // Redirects the device to the MainForm surface; this runs at device creation, which is
            // why drawSurface is set in the constructor beforehand.
            e.GraphicsDeviceInformation.PresentationParameters.DeviceWindowHandle = drawSurface;
        }

        /// <summary>
        /// Gives callers the same Scanner3D instance this loop drives.
        /// </summary>
        public Scanner3D Scanner { get { return scanner3D; } }

        public void ShowModel()
        {
            // Paths are relative to the working directory; the data is written to a .3dmod file
            // whose path is passed as the viewer's argument, and Process.Start does not wait, so
            // the game loop continues while the viewer runs.
            scanner3D.SaveMemoryTXT("../../../../../model.3dmod");
            Process.Start("..\\..\\..\\..\\..\\3D model viewer\\XNA1\\XNA1\\bin\\x86\\Debug\\XNA1.exe", "../../../../../model.3dmod");
        }
    }
}
