MODULE MainModule
  VAR num counter := 0;
  RECORD point2
    num x;
    num y;
  ENDRECORD
  PROC main()
    VAR num i;
    i := 1;
    counter := counter + i;
  ERROR
    RETURN;
  ENDPROC
  FUNC num addOne(num a, \num b | num c)
    RETURN a + 1;
  ENDFUNC
  TRAP onStop
    StopMove;
  ENDTRAP
ENDMODULE
