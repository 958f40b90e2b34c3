; Stand-in for the host's hatch pattern file (host not available here): a few plain patterns of its own.
*SOLID, Solid fill
45, 0,0, 0,.125
*LINES, Horizontal lines
0, 0,0, 0,.125
*DIAGONAL, Diagonal lines
45, 0,0, 0,.125
*CROSS, Crossed lines
0, 0,0, 0,.125
90, 0,0, 0,.125
*DIAGCROSS, Crossed diagonal lines
45, 0,0, 0,.125
135, 0,0, 0,.125
